using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using PlayerHost;

namespace PlayerTests
{
    /// <summary>
    /// The player as a user starts it: the host program in a process of its own, with its own
    /// connection ID and documents folder. Its console is the screen.
    /// </summary>
    public sealed class Player : IDisposable
    {
        public readonly string Id = Guid.NewGuid().ToString("N");
        public readonly string Documents = Directory.CreateTempSubdirectory("player").FullName;
        private readonly List<string> lines = new List<string>();
        private Process process;

        /// <summary>
        /// Starts the host; PLAYER_DB_URL is the database web service stand-in unless given, and
        /// without network the host runs where only a loopback that is down exists. A password
        /// given is sent to the service instead of the page's default.
        /// </summary>
        public void Start(string databaseUrl = Database.ServiceUrl, bool network = true, string password = null)
        {
            string idFile = Path.Combine(Documents, "..", Id + ".id");
            File.WriteAllText(idFile, Id);
            string host = Path.Combine(AppContext.BaseDirectory, "PlayerHost.dll");
            ProcessStartInfo start = network ? new ProcessStartInfo("dotnet", host) : new ProcessStartInfo("unshare", "-n dotnet " + host);
            start.RedirectStandardOutput = true;
            start.Environment["PLAYER_DOCUMENTS"] = Documents;
            start.Environment["PLAYER_MACHINE_ID_FILE"] = idFile;
            start.Environment["PLAYER_DB_URL"] = databaseUrl;
            if (password != null)
            {
                start.Environment["PLAYER_DB_PASSWORD"] = password;
            }
            process = Process.Start(start);
            process.OutputDataReceived += (sender, e) =>
            {
                lock (lines)
                {
                    if (e.Data != null)
                    {
                        lines.Add(e.Data);
                    }
                }
            };
            process.BeginOutputReadLine();
        }

        public string[] Lines
        {
            get
            {
                lock (lines)
                {
                    return lines.ToArray();
                }
            }
        }

        /// <summary>
        /// The first screen line, from the given one on, that holds the text.
        /// </summary>
        public int WaitFor(string text, int seconds = 20, int from = 0)
        {
            int found = -1;
            Wait.Until(() => (found = Array.FindIndex(Lines, from, l => l.Contains(text))) >= 0, seconds,
                "no screen line with '" + text + "' in:\n" + string.Join("\n", Lines.Skip(from)));
            return found;
        }

        /// <summary>
        /// Sends the player to sleep the way a user stops it.
        /// </summary>
        public void Stop()
        {
            if (process != null && !process.HasExited)
            {
                Process.Start("kill", "-TERM " + process.Id).WaitForExit();
                process.WaitForExit(20000);
            }
        }

        public void Dispose()
        {
            if (process != null && !process.HasExited)
            {
                process.Kill();
            }
            process?.WaitForExit();
        }
    }

    public static class Wait
    {
        public static void Until(Func<bool> condition, double seconds, string what)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > seconds)
                {
                    throw new TimeoutException(what);
                }
                Thread.Sleep(100);
            }
        }
    }

    /// <summary>
    /// The host's platform in this process, for the player's parts that need Forms.
    /// </summary>
    public static class Platform
    {
        private static MainThread mainThread;

        static Platform()
        {
            // The tests beside these block pool threads; the page's timers need some.
            ThreadPool.SetMinThreads(32, 32);
        }

        public static T Invoke<T>(Func<T> func)
        {
            if (mainThread == null)
            {
                Restart();
            }
            return mainThread.Invoke(func);
        }

        /// <summary>
        /// Stops all that runs on the main thread, and starts a new one.
        /// </summary>
        public static void Restart()
        {
            mainThread?.Stop();
            mainThread = Program.Start();
            new Thread(mainThread.Run) { IsBackground = true }.Start();
        }
    }
}
