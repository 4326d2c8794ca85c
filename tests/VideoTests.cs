/*
 * Lists a player with its own FTP folder, puts clips into that folder or changes it while the host
 * runs, and checks the screen lines, the documents folder and the Events table. Limits of 80 s
 * leave room for the next one-minute sync pass, and the short limits cover what must follow at
 * once.
 */
using System.IO;
using System.Linq;
using System.Threading;

namespace PlayerTests
{
    // Each class runs beside the others: a sync pass comes every minute.
    public class TwoClipsTests
    {
        [Fact]
        public void AreDownloadedOnePassEachAndPlayedInTurn()
        {
            using (var player = new Player())
            {
                string folder = Ftp.Folder(Database.AddPlayer(player.Id));
                Ftp.AddClip(folder, "a.mp4");
                Ftp.AddClip(folder, "b.mp4");
                player.Start();
                int started = player.WaitFor("player: playing " + player.Documents);
                // Which clip plays first depends on the host, so its name is taken from the end of
                // the path in the playing line, and the other clip becomes the second.
                string first = player.Lines[started].Split('/').Last();
                string second = first == "a.mp4" ? "b.mp4" : "a.mp4";
                // Only one file is local while the first clip plays, which shows that each pass
                // downloads one file.
                Assert.Equal(new[] { first }, Directory.GetFiles(player.Documents).Select(Path.GetFileName));
                // The second clip must arrive by the next pass, and the first must then play again
                // within 10 s, counted from the second clip's line.
                int played = player.WaitFor("player: playing " + player.Documents + "/" + second, 80);
                player.WaitFor("player: playing " + player.Documents + "/" + first, 10, played);
            }
        }
    }

    public class RemovedClipTests
    {
        [Fact]
        public void IsDeletedAndNoLongerPlayed()
        {
            using (var player = new Player())
            {
                string folder = Ftp.Folder(Database.AddPlayer(player.Id));
                Ftp.AddClip(folder, "a.mp4");
                player.Start();
                player.WaitFor("player: playing " + player.Documents + "/a.mp4");
                // Removing the clip from the server folder must make the next pass delete the
                // local copy.
                File.Delete(folder + "/files/a.mp4");
                Wait.Until(() => !File.Exists(player.Documents + "/a.mp4"), 80, "a.mp4 not deleted");
                int deleted = player.Lines.Length;
                // The search starts one line before the count, so it also accepts the label when
                // it was already the last line shown.
                player.WaitFor("lbl: Nothing Scheduled.", 5, deleted - 1);
                Thread.Sleep(3000);
                // Three seconds with no new playing line show that the clip has left the playlist.
                Assert.DoesNotContain(player.Lines.Skip(deleted), l => l.StartsWith("player: playing"));
            }
        }
    }

    public class FailedListingTests
    {
        [Fact]
        public void LeavesTheVideosPlaying()
        {
            using (var player = new Player())
            {
                string folder = Ftp.Folder(Database.AddPlayer(player.Id));
                Ftp.AddClip(folder, "a.mp4");
                player.Start();
                player.WaitFor("player: playing " + player.Documents + "/a.mp4");
                // Renaming the files folder makes the next listing fail. The label still appears,
                // but the local copy must stay and play again within 10 s.
                Directory.Move(folder + "/files", folder + "/files.off");
                int failed = player.WaitFor("lbl: Nothing Scheduled.", 80);
                Assert.True(File.Exists(player.Documents + "/a.mp4"));
                player.WaitFor("player: playing " + player.Documents + "/a.mp4", 10, failed);
            }
        }
    }

    public class MissingFileTests
    {
        [Fact]
        public void IsDroppedFromThePlaylist()
        {
            using (var player = new Player())
            {
                string folder = Ftp.Folder(Database.AddPlayer(player.Id, ("IsDebug", 1)));
                Ftp.AddClip(folder, "a.mp4");
                player.Start();
                player.WaitFor("player: playing " + player.Documents + "/a.mp4");
                // With debugging on, deleting the local copy must produce an event type 9 row
                // naming its path, and then no clip may play for 2 s.
                File.Delete(player.Documents + "/a.mp4");
                Database.WaitFor(5, "SELECT EventID FROM Events WHERE ConnectionID = @Id AND EventType = 9 AND Message = @Message",
                    ("Id", player.Id), ("Message", "File not found in specified path: " + player.Documents + "/a.mp4"));
                int dropped = player.Lines.Length;
                Thread.Sleep(2000);
                Assert.DoesNotContain(player.Lines.Skip(dropped), l => l.StartsWith("player: playing"));
            }
        }
    }

    public class NotAVideoTests
    {
        [Fact]
        public void LogsAnErrorAndTheNextClipPlays()
        {
            using (var player = new Player())
            {
                string folder = Ftp.Folder(Database.AddPlayer(player.Id));
                Ftp.AddClip(folder, "a.mp4");
                player.Start();
                player.WaitFor("player: playing " + player.Documents + "/a.mp4");
                // The text file is downloaded like a clip. Its error row is awaited, and a.mp4
                // must then play again in the lines shown after that point.
                File.WriteAllText(folder + "/files/b.mp4", "not a video");
                Database.WaitFor(80, "SELECT EventID FROM Events WHERE ConnectionID = @Id AND EventType = 2 AND Message = @Message",
                    ("Id", player.Id), ("Message", "Unable to play video " + player.Documents + "/b.mp4"));
                player.WaitFor("player: playing " + player.Documents + "/a.mp4", 10, player.Lines.Length);
            }
        }
    }

    public class ScheduleTests
    {
        [Fact]
        public void EmptyFolderShowsNothingScheduled()
        {
            using (var player = new Player())
            {
                Ftp.Folder(Database.AddPlayer(player.Id));
                player.Start();
                player.WaitFor("lbl: Nothing Scheduled.");
                // An empty folder is not an error, so no event type 2 row may be written.
                Assert.Null(Database.Scalar("SELECT EventID FROM Events WHERE ConnectionID = @Id AND EventType = 2", ("Id", player.Id)));
            }
        }

        [Fact]
        public void FileTooLargeForTheDeviceIsReported()
        {
            using (var player = new Player())
            {
                string folder = Ftp.Folder(Database.AddPlayer(player.Id));
                using (FileStream huge = File.Create(folder + "/files/huge.mp4"))
                {
                    // 1L << 40 is 1,099,511,627,776 bytes. SetLength grows the file without
                    // writing its content, and the host must report it and create no local copy.
                    huge.SetLength(1L << 40);
                }
                player.Start();
                player.WaitFor("lbl: Problem with file huge.mp4. It might be too large for your playback device.");
                Assert.False(File.Exists(player.Documents + "/huge.mp4"));
            }
        }

        [Fact]
        public void ThumbnailOfThePlayingClipIsUploaded()
        {
            using (var player = new Player())
            {
                string folder = Ftp.Folder(Database.AddPlayer(player.Id, ("IntervalThumbnailUpload", 1)));
                Ftp.AddClip(folder, "a.mp4", 3);
                player.Start();
                player.WaitFor("player: playing " + player.Documents + "/a.mp4");
                string thumbnail = folder + "/thumbnail/thumbnail.jpg";
                // The file must be longer than 2 bytes before its first three bytes are compared
                // with FF D8 FF, the JPEG start-of-image marker followed by the next marker's
                // prefix.
                Wait.Until(() => File.Exists(thumbnail) && new FileInfo(thumbnail).Length > 2, 10, "no thumbnail");
                Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF }, File.ReadAllBytes(thumbnail).Take(3));
            }
        }
    }
}
