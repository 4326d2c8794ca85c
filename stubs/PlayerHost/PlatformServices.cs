// Part of the host stand-in (see Program.cs): what a Xamarin.Forms platform gives Forms, for a
// 1920x1080 screen whose renderer is this console.
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PlayerHost
{
    public class PlatformServices : IPlatformServices, ISystemResourcesProvider
    {
        private readonly MainThread mainThread;

        public PlatformServices(MainThread mainThread)
        {
            this.mainThread = mainThread;
        }

        public bool IsInvokeRequired => !mainThread.IsCurrent;

        public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;

        public string RuntimePlatform => "Linux";

        public void BeginInvokeOnMainThread(Action action)
        {
            mainThread.Post(_ => action(), null);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            mainThread.StartTimer(interval, callback);
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            // Every NamedSize gives 16 here, whereas a real Forms platform gives each named size
            // its own value.
            return 16;
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        /// <summary>
        /// A label is as large as its text in its font size; other views need no room of their own.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Both constraints are ignored: a label stays one line, 0.6 font sizes wide per
            // character, where a real renderer measures and wraps the text in the width given.
            if (view is Label label)
            {
                double width = (label.Text ?? "").Length * label.FontSize * 0.6 + label.Padding.HorizontalThickness;
                return new SizeRequest(new Size(width, label.FontSize * 1.2 + label.Padding.VerticalThickness));
            }
            return new SizeRequest(new Size(0, 0));
        }

        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }

        public Ticker CreateTicker() => throw new NotSupportedException();

        public string GetHash(string input) => throw new NotSupportedException();

        public string GetMD5Hash(string input) => throw new NotSupportedException();

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) => throw new NotSupportedException();

        public void QuitApplication() => throw new NotSupportedException();
    }

    public class ScreenInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1920, 1080);

        public override Size ScaledScreenSize => PixelScreenSize;

        public override double ScalingFactor => 1;
    }
}
