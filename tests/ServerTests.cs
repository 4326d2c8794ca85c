/*
 * Runs the host as its own process for each test and checks what it writes to the server, through
 * its screen lines and the Players and Events tables. Each test uses a fresh connection ID, so
 * tests can share one database.
 */
using System;
using System.Threading;

namespace PlayerTests
{
    /// <summary>
    /// What the player keeps on the server: its listing, log-on, keep-alive, events and log-off.
    /// </summary>
    public class ServerTests
    {
        [Fact]
        public void UnlistedIdIsLoggedUntilListed()
        {
            using (var player = new Player())
            {
                player.Start();
                // The index of the ID line is kept so that later waits accept only lines shown
                // after it.
                int shown = player.WaitFor("lbl: Your connection ID is " + player.Id);
                // The player is added only after the unlisted event appears, so the label that
                // follows shows the host found the listing without being restarted.
                Database.WaitFor(20, "SELECT EventID FROM Events WHERE EventType = 1 AND Message = @Message", ("Message", "Unlisted connectionid used: " + player.Id));
                Database.AddPlayer(player.Id);
                player.WaitFor("lbl: Checking Files...", 15, shown);
                player.WaitFor("player: playing " + AppContext.BaseDirectory + "Intro.mp4", 5, shown);
            }
        }

        [Fact]
        public void LogsOnKeepsAliveAuditsAndLogsOff()
        {
            using (var player = new Player())
            {
                // A keep-alive interval of 1 lets LastSeen move past LastLogOn quickly, and
                // IsDebug 1 allows the event type 9 row checked below.
                Database.AddPlayer(player.Id, ("IntervalKeepAlive", 1), ("IsDebug", 1));
                player.Start();
                var id = ("Id", (object)player.Id);
                Database.WaitFor(20, "SELECT LastLogOn FROM Players WHERE ConnectionID = @Id", id);
                Assert.Equal("1.0.0.0 3 1920x1080", Database.Scalar("SELECT CONCAT(SoftwareVersion, ' ', Platform, ' ', ScreenWidth, 'x', ScreenHeight) FROM Players WHERE ConnectionID = @Id", id));
                Database.WaitFor(20, "SELECT PlayerID FROM Players WHERE ConnectionID = @Id AND LastSeen > LastLogOn", id);
                player.WaitFor("lbl: Nothing Scheduled.");
                Assert.NotNull(Database.Scalar("SELECT EventID FROM Events WHERE ConnectionID = @Id AND EventType = 9 AND Message = 'DownloadFtpDirectory '", id));
                Assert.Null(Database.Scalar("SELECT LastLogOff FROM Players WHERE ConnectionID = @Id", id));
                // Stop sends SIGTERM and waits for the exit, so LastLogOff must be set by the time
                // it returns although it was empty just before.
                player.Stop();
                Assert.NotNull(Database.Scalar("SELECT LastLogOff FROM Players WHERE ConnectionID = @Id", id));
            }
        }

        [Fact]
        public void LogOnThatFailsIsRetriedAndKeepsAliveOnlyOnceLoggedOn()
        {
            using (var player = new Player())
            {
                Database.AddPlayer(player.Id, ("IntervalKeepAlive", 1));
                player.Start();
                player.WaitFor("player: playing " + AppContext.BaseDirectory + "Intro.mp4");
                // Unlisted when the flow logs on, 3 s after it starts; listed again before the next pass.
                var id = ("Id", (object)player.Id);
                // The ID is hidden for 8 s around the first log-on, and 32 more seconds pass, 40 s
                // in all and still inside the one-minute pass. LastSeen stays null because no
                // keep-alive runs before a log-on succeeds. The next pass must then log on and
                // raise LastSeen within 40 s.
                Database.Scalar("UPDATE Players SET ConnectionID = CONCAT('-', @Id) WHERE ConnectionID = @Id", id);
                Thread.Sleep(8000);
                Database.Scalar("UPDATE Players SET ConnectionID = @Id WHERE ConnectionID = CONCAT('-', @Id)", id);
                Thread.Sleep(32000);
                Assert.Null(Database.Scalar("SELECT LastSeen FROM Players WHERE ConnectionID = @Id", id));
                Database.WaitFor(40, "SELECT PlayerID FROM Players WHERE ConnectionID = @Id AND LastSeen > LastLogOn", id);
            }
        }

        [Fact]
        public void ErrorsAreLoggedAndAuditsOnlyWhileDebugging()
        {
            using (var player = new Player())
            {
                // IsDebug 0 and an FTP server at localhost port 9 make the download fail, so an
                // event type 2 row is expected but the type 9 row is not.
                Database.AddPlayer(player.Id, ("IsDebug", 0), ("FTPServer", "localhost:9"));
                player.Start();
                player.WaitFor("lbl: Nothing Scheduled.");
                var id = ("Id", (object)player.Id);
                Assert.NotNull(Database.Scalar("SELECT EventID FROM Events WHERE ConnectionID = @Id AND EventType = 2 AND Message LIKE 'DownloadFtpDirectory: %'", id));
                Assert.Null(Database.Scalar("SELECT EventID FROM Events WHERE ConnectionID = @Id AND EventType = 9 AND Message = 'DownloadFtpDirectory '", id));
            }
        }
    }
}
