using System.Diagnostics;
using System.IO;

namespace PlayerTests
{
    /// <summary>
    /// The customer's FTP host stand-in's folders, as the services script starts it.
    /// </summary>
    public static class Ftp
    {
        /// <summary>
        /// The player's folder, with its files and thumbnail folders.
        /// </summary>
        public static string Folder(int playerId)
        {
            string folder = "/tmp/player-ftp/public_html/players/" + playerId;
            Directory.CreateDirectory(folder + "/files");
            Directory.CreateDirectory(folder + "/thumbnail");
            return folder;
        }

        public static void AddClip(string folder, string name, int seconds = 1)
        {
            Process.Start("ffmpeg", "-v error -f lavfi -i testsrc=s=160x90:r=25:d=" + seconds + " -pix_fmt yuv420p " + folder + "/files/" + name).WaitForExit();
        }
    }
}
