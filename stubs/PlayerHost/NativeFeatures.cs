// Part of the host stand-in (see Program.cs): the device's INativeFeatures, for this machine.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using VideoPlayerDemos;

namespace PlayerHost
{
    public class NativeFeatures : INativeFeatures
    {
        private readonly string documents;

        public NativeFeatures(string documents)
        {
            this.documents = documents;
        }

        /// <summary>
        /// This machine's stable id; PLAYER_MACHINE_ID_FILE names another file holding one.
        /// </summary>
        public string GetDeviceId()
        {
            return File.ReadAllText(Environment.GetEnvironmentVariable("PLAYER_MACHINE_ID_FILE") ?? "/etc/machine-id").Trim();
        }

        public int GetMemory()
        {
            string line = File.ReadLines("/proc/meminfo").First(l => l.StartsWith("MemAvailable:"));
            return (int)(long.Parse(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)[1]) / 1024);
        }

        public byte[] CaptureScreenAsync(string file, double positionMs)
        {
            // Where the clip has ended, its last frame. The position is written without an exponent,
            // which ffmpeg refuses.
            Func<string, string, byte[]> capture = (seek, at) =>
                Run("ffmpeg", "-v", "error", seek, at, "-i", file, "-frames:v", "1", "-f", "image2pipe", "-c:v", "mjpeg", "-");
            byte[] frame = capture("-ss", (positionMs / 1000).ToString("0.######", CultureInfo.InvariantCulture));
            return frame?.Length == 0 ? capture("-sseof", "-0.5") : frame;
        }

        public bool HasSufficientMemory(long fileSize)
        {
            return new DriveInfo(documents).AvailableFreeSpace > fileSize;
        }

        /// <summary>
        /// The program's output, or null when it fails.
        /// </summary>
        public static byte[] Run(string program, params string[] args)
        {
            var start = new ProcessStartInfo(program) { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            using (Process process = Process.Start(start))
            {
                var output = new MemoryStream();
                process.StandardError.ReadToEndAsync();
                process.StandardOutput.BaseStream.CopyTo(output);
                process.WaitForExit();
                return process.ExitCode == 0 ? output.ToArray() : null;
            }
        }
    }
}
