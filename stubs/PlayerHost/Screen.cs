// Part of the host stand-in (see Program.cs): the renderers. The screen is this console: one line
// whenever a label's text changes and whenever the video player starts a clip.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using FormsVideoLibrary;
using Xamarin.Forms;

namespace PlayerHost
{
    public static class Screen
    {
        /// <summary>
        /// Renders the page's labels and video players, and lays it out on the 1920x1080 screen.
        /// </summary>
        public static void Show(Page page)
        {
            page.IsPlatformEnabled = true;
            // Descendants are walked once, so a view added after Show gets no renderer and prints
            // nothing, unlike a real platform, which renders views added later.
            foreach (Element element in page.Descendants())
            {
                ((VisualElement)element).IsPlatformEnabled = true;
                if (element is Label label)
                {
                    Print(label);
                    label.PropertyChanged += (sender, e) =>
                    {
                        if (e.PropertyName == Label.TextProperty.PropertyName)
                        {
                            Print(label);
                        }
                    };
                }
                else if (element is VideoPlayer player)
                {
                    new VideoRenderer(player);
                }
            }
            page.Layout(new Rectangle(0, 0, 1920, 1080));
        }

        private static void Print(Label label)
        {
            if (label.Text != null)
            {
                Console.WriteLine(label.StyleId + ": " + label.Text);
            }
        }
    }

    /// <summary>
    /// Plays a clip by its length, as ffprobe reads it: Playing while it lasts, then Paused.
    /// </summary>
    public class VideoRenderer
    {
        private readonly VideoPlayer player;
        private DateTime started;
        private TimeSpan length;

        public VideoRenderer(VideoPlayer player)
        {
            this.player = player;
            player.PlayRequested += (sender, e) => Play();
            Device.StartTimer(TimeSpan.FromMilliseconds(100), Tick);
            if (player.Source != null)
            {
                Play();
            }
        }

        private void Play()
        {
            string path = player.Source is FileVideoSource file
                ? file.File
                : Path.Combine(AppContext.BaseDirectory, ((ResourceVideoSource)player.Source).Path);
            player.Status = VideoStatus.NotReady;
            try
            {
                byte[] probe = NativeFeatures.Run("ffprobe", "-v", "error", "-show_entries", "format=duration", "-of", "default=nw=1:nk=1", path);
                if (probe == null || !double.TryParse(Encoding.ASCII.GetString(probe), NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds))
                {
                    Device.BeginInvokeOnMainThread(() => MessagingCenter.Send<string, string>(path, "play", path));
                    return;
                }
                length = TimeSpan.FromSeconds(seconds);
                started = DateTime.UtcNow;
                player.Position = TimeSpan.Zero;
                player.Status = VideoStatus.Playing;
                Console.WriteLine("player: playing " + path);
            }
            catch (Exception ex)
            {
                MessagingCenter.Send<string>(ex.Message, "error");
            }
        }

        private bool Tick()
        {
            if (player.Status == VideoStatus.Playing)
            {
                // Position is wall-clock time since Play, capped at the clip's length, and nothing
                // is decoded, while a real renderer reads the position from its native player.
                TimeSpan position = DateTime.UtcNow - started;
                player.Position = position < length ? position : length;
                if (position >= length)
                {
                    player.Status = VideoStatus.Paused;
                }
            }
            return true;
        }
    }
}
