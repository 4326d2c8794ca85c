// Stand-in for the player's host: the screen device's Xamarin.Forms platform, which can't run here.
// It does the platform's part and no more: Forms' platform services with one main thread, the app's
// own documents folder, the device's INativeFeatures, a renderer for labels and the video player
// whose screen is this console, and the app's sleep on Ctrl+C or SIGTERM.
using System;
using System.IO;
using System.Runtime.InteropServices;
using VideoPlayerDemos;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PlayerHost
{
    public static class Program
    {
        public static void Main()
        {
            MainThread mainThread = Start();
            App app = null;
            mainThread.Post(_ => app = Launch(), null);
            Action<PosixSignalContext> sleep = signal =>
            {
                signal.Cancel = true;
                mainThread.Post(_ =>
                {
                    app?.SendSleep();
                    mainThread.Stop();
                }, null);
            };
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, sleep))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, sleep))
            {
                mainThread.Run();
            }
        }

        /// <summary>
        /// Sets up the platform; the caller runs the returned main thread. The app's documents
        /// folder is PLAYER_DOCUMENTS, or Documents beside this program: the page deletes every
        /// file in it, so it is never the user's.
        /// </summary>
        public static MainThread Start()
        {
            string documents = Path.GetFullPath(Environment.GetEnvironmentVariable("PLAYER_DOCUMENTS") ?? Path.Combine(AppContext.BaseDirectory, "Documents"));
            Directory.CreateDirectory(documents);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", documents);

            var mainThread = new MainThread();
            var services = new PlatformServices(mainThread);
            Device.PlatformServices = services;
            Device.Info = new ScreenInfo();
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(services);
            DependencyService.RegisterSingleton<INativeFeatures>(new NativeFeatures(documents));
            return mainThread;
        }

        /// <summary>
        /// Creates the app and shows its page; on the main thread.
        /// </summary>
        public static App Launch()
        {
            var app = new App();
            Screen.Show(app.MainPage);
            app.SendStart();
            return app;
        }
    }
}
