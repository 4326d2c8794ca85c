using System;
using Xamarin.Forms;

namespace FormsVideoLibrary
{
    /// <summary>
    /// A view that plays a VideoSource. The platform's renderer plays it on PlayRequested and
    /// keeps Status and Position up to date; UpdateStatus is raised every 100 ms.
    /// </summary>
    public class VideoPlayer : View
    {
        public event EventHandler UpdateStatus;

        public event EventHandler PlayRequested;

        public VideoSource Source { get; set; }

        public VideoStatus Status { get; set; }

        public TimeSpan Position { get; set; }

        public VideoPlayer()
        {
            Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
            {
                UpdateStatus?.Invoke(this, EventArgs.Empty);
                return true;
            });
        }

        public void Play()
        {
            PlayRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
