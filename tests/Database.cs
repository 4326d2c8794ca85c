using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using MySqlConnector;

namespace PlayerTests
{
    /// <summary>
    /// The player's database, as the services script sets it up.
    /// </summary>
    public static class Database
    {
        public const string ServiceUrl = "http://localhost:5080/";
        private const string Connection = "Server=localhost;User ID=player;Password=player;Database=player";

        /// <summary>
        /// Lists a player: its row with the given settings, beside working ones. Returns its PlayerID.
        /// </summary>
        public static int AddPlayer(string id, params (string Column, object Value)[] settings)
        {
            var values = new (string Column, object Value)[]
            {
                ("CustomerID", 1), ("ConnectionID", id), ("FTPServer", "localhost:2121"), ("FTPUsername", "customer"),
                ("FTPPassword", "secret"), ("PlayerPath", "/players")
            }.Where(d => !settings.Any(s => s.Column == d.Column)).Concat(settings).ToArray();
            Execute("INSERT INTO Players (" + string.Join(", ", values.Select(v => v.Column)) + ") VALUES ("
                + string.Join(", ", values.Select(v => "@" + v.Column)) + ")", values);
            return (int)Scalar("SELECT PlayerID FROM Players WHERE ConnectionID = @Id", ("Id", id));
        }

        public static int Execute(string sql, params (string Name, object Value)[] values)
        {
            using (MySqlCommand command = Command(sql, values))
            {
                return command.ExecuteNonQuery();
            }
        }

        public static object Scalar(string sql, params (string Name, object Value)[] values)
        {
            using (MySqlCommand command = Command(sql, values))
            {
                object value = command.ExecuteScalar();
                return value is DBNull ? null : value;
            }
        }

        /// <summary>
        /// Asks until the answer is not null.
        /// </summary>
        public static object WaitFor(string sql, params (string Name, object Value)[] values)
        {
            return WaitFor(20, sql, values);
        }

        public static object WaitFor(int seconds, string sql, params (string Name, object Value)[] values)
        {
            var watch = Stopwatch.StartNew();
            object value;
            while ((value = Scalar(sql, values)) == null && watch.Elapsed.TotalSeconds < seconds)
            {
                Thread.Sleep(200);
            }
            return value ?? throw new TimeoutException(sql);
        }

        private static MySqlCommand Command(string sql, (string Name, object Value)[] values)
        {
            var db = new MySqlConnection(Connection);
            db.Open();
            var command = new MySqlCommand(sql, db);
            foreach (var value in values)
            {
                command.Parameters.AddWithValue("@" + value.Name, value.Value);
            }
            command.Disposed += (sender, e) => db.Dispose();
            return command;
        }
    }
}
