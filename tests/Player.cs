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
        /// without network the host runs where only a loopback that is down exists.
        /// </summary>
        public void Start(string databaseUrl = Database.ServiceUrl, bool network = true)
        {
            string idFile = Path.Combine(Documents, "..", Id + ".id");
            File.WriteAllText(idFile, Id);
            string host = Path.Combine(AppContext.BaseDirectory, "PlayerHost.dll");
            ProcessStartInfo start = network ? new ProcessStartInfo("dotnet", host) : new ProcessStartInfo("unshare", "-n dotnet " + host);
            start.RedirectStandardOutput = true;
            start.Environment["PLAYER_DOCUMENTS"] = Documents;
            start.Environment["PLAYER_MACHINE_ID_FILE"] = idFile;
            start.Environment["PLAYER_DB_URL"] = databaseUrl;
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
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed.TotalSeconds < seconds)
            {
                int found = Array.FindIndex(Lines, from, l => l.Contains(text));
                if (found >= 0)
                {
                    return found;
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("no screen line with '" + text + "' in:\n" + string.Join("\n", Lines.Skip(from)));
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

    /// <summary>
    /// The host's platform in this process, for the player's parts that need Forms but no page.
    /// </summary>
    public static class Platform
    {
        private static readonly Lazy<MainThread> mainThread = new Lazy<MainThread>(() =>
        {
            MainThread started = Program.Start();
            new Thread(started.Run) { IsBackground = true }.Start();
            return started;
        });

        public static T Invoke<T>(Func<T> func)
        {
            return mainThread.Value.Invoke(func);
        }
    }
}
