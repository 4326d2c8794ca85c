/*
 * Tests that the clock and ticker follow the settings in the player's database row. The first test
 * runs the app's page in this process: it lists a player under a fresh id, launches the app
 * through Platform.Invoke, and checks the views' properties and the ticker strip's movement.
 * Platform.Restart is called after that test. The other two tests start a Player and read its
 * printed lines or the Events table. With both views turned off, no clock or ticker line may
 * appear, and with a clock font size of "big" the player must still play its clip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using PlayerHost;
using VideoPlayerDemos;
using Xamarin.Forms;

namespace PlayerTests
{
    /// <summary>
    /// The page in this process, to see how it lays out the clock and the ticker; the only page
    /// here, since the page keeps its state in static fields.
    /// </summary>
    [Collection("Forms in this process")]
    public class ClockAndTickerTests : IDisposable
    {
        [Fact]
        public void ShownAsThePlayersRowSets()
        {
            // A fresh id per run makes the Players row added below a new one, and GetDeviceId
            // reads the id back through PLAYER_MACHINE_ID_FILE.
            string id = Guid.NewGuid().ToString("N");
            string idFile = Path.Combine(Path.GetTempPath(), id);
            File.WriteAllText(idFile, id);
            Database.AddPlayer(id, ("ShowClock", "1"), ("ClockFormat", "3"), ("ClockPosition", "6"), ("ClockFontSize", "40"),
                ("ClockColor", "#FF0000"), ("ClockMargin", "10,20,30,40"), ("ClockPadding", "1,2,3,4"), ("ShowTicker", "1"),
                ("TickerDirection", "2"), ("TickerSpeed", "100"), ("TickerText", "News"), ("TickerMargin", "5,6,7,8"));
            Environment.SetEnvironmentVariable("PLAYER_MACHINE_ID_FILE", idFile);
            Environment.SetEnvironmentVariable("PLAYER_DB_URL", Database.ServiceUrl);
            Page page = Platform.Invoke(() => Program.Launch().MainPage);
            var clock = page.FindByName<Label>("lblClock");
            var ticker = page.FindByName<Label>("tickerLabel");
            var strip = page.FindByName<StackLayout>("stack");

            // The checks below need the settings already applied, so the test first waits up to 30
            // seconds, as in Database.WaitFor, for the clock's first text.
            Wait.Until(() => Platform.Invoke(() => clock.Text) != null, 30, "no clock");
            Platform.Invoke(() =>
            {
                Assert.True(clock.IsVisible);
                Assert.Matches(@"^\d\d:\d\d:\d\d$", clock.Text);
                Assert.Equal(LayoutAlignment.End, clock.HorizontalOptions.Alignment);
                Assert.Equal(LayoutAlignment.End, clock.VerticalOptions.Alignment);
                Assert.Equal(40, clock.FontSize);
                Assert.Equal(Color.FromHex("#FF0000"), clock.TextColor);
                // The margin "10,20,30,40" is expected as left 10, top 20, right 30, bottom 40.
                Assert.Equal(new Thickness(10, 20, 30, 40), clock.Margin);
                Assert.Equal(new Thickness(1, 2, 3, 4), clock.Padding);
                Assert.Equal("News", ticker.Text);
                Assert.Equal(new Thickness(5, 6, 7, 8), ticker.Margin);
                // The returned value only satisfies Invoke's Func<T>.
                return true;
            });

            // Right to left: the strip moves left until it is out of sight, then re-enters at the right.
            var positions = new List<double>();
            Wait.Until(() =>
            {
                positions.Add(Platform.Invoke(() => strip.TranslationX));
                // This is true only on the sample after the strip jumps back to the right, since
                // while it moves left each sample is no higher than the last.
                return positions.Count > 1 && positions[positions.Count - 1] > positions[positions.Count - 2];
            }, 20, "the strip did not re-enter");
            Assert.True(positions[positions.Count - 2] < -1500);
            Assert.True(positions[positions.Count - 1] > 1000);
        }

        public void Dispose()
        {
            // xUnit calls Dispose after each test of this class.
            Platform.Restart();
        }
    }

    public class HiddenClockAndTickerTests
    {
        [Fact]
        public void StayHidden()
        {
            using (var player = new Player())
            {
                Database.AddPlayer(player.Id, ("ShowClock", "0"), ("ShowTicker", "0"), ("TickerText", "News"));
                player.Start();
                // This line shows that the page is running before the 25 seconds of watching
                // begin.
                player.WaitFor("lbl: Checking Files...");
                Thread.Sleep(25000);
                // Screen prints each label as "StyleId: text", so a shown clock or ticker would
                // leave a line with one of these prefixes.
                Assert.DoesNotContain(player.Lines, l => l.StartsWith("lblClock:") || l.StartsWith("tickerLabel:"));
            }
        }
    }

    public class ClockSizeNotANumberTests
    {
        [Fact]
        public void IsLoggedAndThePlayerGoesOnPlaying()
        {
            using (var player = new Player())
            {
                string folder = Ftp.Folder(Database.AddPlayer(player.Id, ("ShowClock", "1"), ("ClockFontSize", "big")));
                Ftp.AddClip(folder, "a.mp4");
                player.Start();
                Database.WaitFor(30, "SELECT EventID FROM Events WHERE ConnectionID = @Id AND EventType = 2 AND Message LIKE 'ConnectionIDListed: %'", ("Id", player.Id));
                // This is the line VideoRenderer.Play prints once ffprobe reads a length for a.mp4
                // in the player's documents folder.
                player.WaitFor("player: playing " + player.Documents + "/a.mp4", 5, player.Lines.Length);
            }
        }
    }
}
