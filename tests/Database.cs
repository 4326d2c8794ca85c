using System;
using MySqlConnector;

namespace PlayerTests
{
    /// <summary>
    /// The player's database, as the services script sets it up.
    /// </summary>
    public static class Database
    {
        public const string ServiceUrl = "http://localhost:5080/";

        /// <summary>
        /// Lists a player whose files are on the FTP host stand-in, with the given settings.
        /// Returns its PlayerID.
        /// </summary>
        public static int AddPlayer(string id, params (string Column, object Value)[] settings)
        {
            Scalar("INSERT INTO Players (CustomerID, ConnectionID, FTPServer, FTPUsername, FTPPassword, PlayerPath) "
                + "VALUES (1, @Id, 'localhost:2121', 'customer', 'secret', '/players')", ("Id", id));
            foreach (var setting in settings)
            {
                Scalar("UPDATE Players SET " + setting.Column + " = @Value WHERE ConnectionID = @Id", ("Value", setting.Value), ("Id", id));
            }
            return (int)Scalar("SELECT PlayerID FROM Players WHERE ConnectionID = @Id", ("Id", id));
        }

        public static object Scalar(string sql, params (string Name, object Value)[] values)
        {
            using (var db = new MySqlConnection("Server=localhost;User ID=player;Password=player;Database=player"))
            using (var command = new MySqlCommand(sql, db))
            {
                db.Open();
                foreach (var value in values)
                {
                    command.Parameters.AddWithValue("@" + value.Name, value.Value);
                }
                object result = command.ExecuteScalar();
                return result is DBNull ? null : result;
            }
        }

        /// <summary>
        /// Asks until the answer is not null.
        /// </summary>
        public static void WaitFor(int seconds, string sql, params (string Name, object Value)[] values)
        {
            Wait.Until(() => Scalar(sql, values) != null, seconds, sql);
        }
    }
}
