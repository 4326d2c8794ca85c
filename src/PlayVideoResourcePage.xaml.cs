/*
 * Runs a video player page that checks the device's connection ID against a remote database, then
 * downloads .mp4 files from an FTP folder and plays them in a loop from local storage. It also
 * uploads screenshots, sends keep-alive calls, and draws a clock and a scrolling ticker styled
 * from the same database row. Control starts in the constructor and goes through
 * CheckConnectionIdDriver to ExecuteVideoFlow, whose timers call Refresh, which calls Authenticate
 * once and sync after that; sync calls DownloadFtpDirectory, which calls Player_UpdateStatus to
 * start playback. Every database call sends SQL text through GetJSON and parses the reply with
 * ConvertJsonStringToDataSet. The FTP fields set by Authenticate, and the static flags
 * IsDownloading, IsIntroPlayed and IsDebugging, are shared by all these steps.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Data;
using System.Net;
using System.Xml;
using System.IO;
using Newtonsoft.Json;
using Xamarin.Essentials;
using System.Threading;
using System.Threading.Tasks;
using FormsVideoLibrary;
using System.Reflection;
using System.Timers;
using System.Linq;
using System.Net.Http;

namespace VideoPlayerDemos
{
    public partial class PlayVideoResourcePage : ContentPage
    {
        bool _IntroPlaying;
        /// <summary>
        /// Device ID from the native dependency service, read when the field is initialized, before
        /// the constructor body runs; it is the key for every query and stored-procedure call on
        /// this page.
        /// </summary>
        private string _ConnectionID = DependencyService.Get<INativeFeatures>().GetDeviceId();
        /// <summary>
        /// The FTP fields stay null until Authenticate copies them from the player row;
        /// PostScreenShot treats an empty username as not yet authenticated.
        /// </summary>
        private string _FTPServer;
        private string _FTPUsername;
        private string _FTPPassword;
        private string _FTPPath;
        private string _BackGroundColor;
        /// <summary>
        /// Interval strings in seconds, set by PlayerLogOn; Refresh reads a null or "0" value as 30
        /// seconds.
        /// </summary>
        private string _IntervalKeepAlive;
        private string _IntervalThumbnailUpload;
        private string _IntervalLicenseCheck;
        /// <summary>
        /// Set to the MyDocuments folder in ExecuteVideoFlow, before any timer callback can read
        /// it.
        /// </summary>
        private string _LocalVideoPath;
        /// <summary>
        /// Static, so it is shared by every instance of the page; it makes a sync that starts
        /// during a download return early instead of downloading in parallel.
        /// </summary>
        private static bool IsDownloading = false;
        /// <summary>
        /// Starts true so LogAudit sends messages until PlayerLogOn reads the server's IsDebug
        /// flag.
        /// </summary>
        private static bool IsDebugging = true; 
        /// <summary>
        /// Static, so the intro plays once per process even if the page is created again.
        /// </summary>
        private static bool IsIntroPlayed = false; 
        private string MySettings_ConnectionID = "";
        private string _IntroFile = "";
        /// <summary>
        /// -1 means not authenticated yet; Refresh checks _PlayerID against it to decide between
        /// Authenticate and sync.
        /// </summary>
        private int _CustomerID = -1;
        private int _PlayerID = -1;
        private string _RemotePath;
        static System.Timers.Timer tmrLookupConnectionID;
        /// <summary>
        /// Full path of the file last handed to the player; PostScreenShot needs it non-empty to
        /// capture a frame.
        /// </summary>
        private string activeFile = "";
        /// <summary>
        /// Static copy of the latest player row from GetClockInfo; the clock and ticker settings
        /// read it.
        /// </summary>
        private static PlayerModel playerClockObj = null;
        /// <summary>
        /// .NET custom DateTime format chosen by ClockFormat codes 1 to 4; any other code keeps the
        /// previous format.
        /// </summary>
        private string timeFormat = "HH:mm";
        /// <summary>
        /// Stops GetClockInfo from starting another one-second UpdateClockUI timer on each of its
        /// minute refreshes.
        /// </summary>
        private static bool isTimerCreated = false;
        /// <summary>
        /// Period used when the clock timer starts; GetClockInfo sets it to 1000 first, so the
        /// clock updates every second.
        /// </summary>
        private static int clockUpdateTimeInterval = 60000;
        /// <summary>
        /// UpdateClockUI returns this flag, so setting it to false ends the clock timer at its next
        /// tick.
        /// </summary>
        private static bool isClockTimerRunning = true;
        /// <summary>
        /// One shared client used for every GetJSON post.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient();


        #region Ticker Variables
        int currentIndex;
        string[] tickerTexts = { "Ticker Text 1", "Ticker Text 2", "Ticker Text 3" };
        /// <summary>
        /// The animation callbacks return these flags; a false value ends that direction's 20 ms
        /// timer at its next tick.
        /// </summary>
        bool L2RTimerEnabled = true;
        bool R2LTimerEnabled = true;
        /// <summary>
        /// Pixels the ticker moves per 20 ms tick, set to TickerSpeed / 10; for example, 50 gives 5
        /// px per tick, or 250 px per second.
        /// </summary>
        double tickerSpeed = 5;
        /// <summary>
        /// True once an animation timer has been started for the current direction.
        /// </summary>
        private bool isAnimating;
        /// <summary>
        /// False means direction code "1" (left to right) and true means code "2" (right to left).
        /// </summary>
        bool isR2L;
        #endregion

        /// <summary>
        /// Registers LogOff with the App, hides the clock, then either waits for the network or
        /// goes straight to the connection-ID check; any exception during this setup is swallowed.
        /// </summary>
        public PlayVideoResourcePage()
        {
            
            // Must run first, because lbl, player and lblClock are created here and are used in
            // the steps below.
            InitializeComponent();

            ((App)App.Current).RegisterFunc(LogOff);

            //Hiding Clock At Start
            SetClockVisibility(false);

            try
            {
                #region "Check internet connection before connecting player id"
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    lbl.Text = "No internet at the moment.";
                    ShowVideoPlayer(false);
                    // Device.StartTimer repeats while its callback returns true, and
                    // CheckNetworkConnection keeps returning true while there is no internet, so
                    // this polls every 10 seconds.
                    Device.StartTimer(TimeSpan.FromMilliseconds(10000), CheckNetworkConnection);
                }
                else
                {
                    CheckConnectionIdDriver();
                }
                #endregion
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Starts playback if the database has a row for this device; otherwise it shows the ID to
        /// the user, logs the unlisted ID and polls every 10 seconds until the ID appears.
        /// ConnectionIDListed blocks the calling thread until its HTTP reply arrives.
        /// </summary>
        private void CheckConnectionIdDriver()
        {
            if (ConnectionIDListed())
            {
                ExecuteVideoFlow();
            }
            else
            {
                ShowVideoPlayer(false);
                Console.WriteLine(_ConnectionID);
                lbl.Text = "Your connection ID is " + _ConnectionID + ". Please add this to your ValnoNor account. ";

                Device.StartTimer(TimeSpan.FromMilliseconds(10000), CheckConnectionId);

                LogEvent("Unlisted connectionid used: " + _ConnectionID);
            }
        }

        /// <summary>
        /// Returns true to keep polling while offline; once online it hands off to
        /// CheckConnectionIdDriver and returns false to stop this timer.
        /// </summary>
        private bool CheckNetworkConnection()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                return true;
            }
            else
            {
                CheckConnectionIdDriver();
                return false;
            }
        }

        /// <summary>
        /// Follows the same polling rule: it returns false to stop the timer once the ID is listed,
        /// and logs each failed attempt.
        /// </summary>
        private bool CheckConnectionId()
        {

            if (ConnectionIDListed())
            {
                UpdateLabel("Checking Files...");
                ExecuteVideoFlow();

                return false;
            }
            else
            {
                LogEvent("Unlisted connectionid used (2): " + _ConnectionID);
                return true;
            }
        }

        /// <summary>
        /// Shows an alert with the free-memory value reported by the native GetMemory call.
        /// </summary>
        private void checkMemory()
        {

            #region "Display free memory available in MB for Android and IPhone"

            int memory = DependencyService.Get<INativeFeatures>().GetMemory();
            string memory_in_mb = "memory is " + memory.ToString();
            DisplayAlert("Memory", memory_in_mb, "OK");

            #endregion        
        }

        /// <summary>
        /// Builds the running state once the device is listed. The UpdateStatus handler is attached
        /// before the timers start, so playback can move on by itself. A 3-second one-shot timer
        /// starts the first playback and the first Refresh, a 60-second timer repeats the FTP sync,
        /// and another 60-second timer uploads thumbnails. After that, every top-level file in the
        /// documents folder is deleted, so each start downloads its videos again.
        /// </summary>
        private void ExecuteVideoFlow()
        {
            try
            {
                lblGrd.IsVisible = false;
                
                ShowVideoPlayer(true);
                // The player raises UpdateStatus when its state changes; Player_UpdateStatus uses
                // it to load the next local video after a pause.
                player.UpdateStatus += Player_UpdateStatus;

                Device.StartTimer(TimeSpan.FromMilliseconds(3000), TimerElapsedOnce);
                Device.StartTimer(TimeSpan.FromMilliseconds(60000), TimerElapsedFTPSync);
                Device.StartTimer(TimeSpan.FromMilliseconds(60000), timerThumbnail);

                // Not awaited, because the method delays 18 seconds before its first clock and
                // ticker lookup.
                SetupClockTickerTimer();

                this.Focus();

                _LocalVideoPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
                // LocalStorage records can outlive the deleted files; Player_UpdateStatus drops
                // any record whose file is missing.
                CleanLocalVideoFolder();

                // A "play" message with a string payload makes the player try another video and
                // logs the payload as an error.
                MessagingCenter.Subscribe<String, String>(this, "play", (arg, mesg) => {
                    Player_UpdateStatus(null, null);
                    LogError("Unable to play video " + mesg);
                });

                // Each "error" message string goes to the audit log, which is sent only while
                // IsDebugging is true.
                MessagingCenter.Subscribe<String>(this, "error", (arg) => {

                    LogAudit(arg);
                });

                if (!IsIntroPlayed)
                {
                    IsIntroPlayed = true;
                    player.IsVisible = true;
                    // Loads "Intro.mp4" as an embedded resource, so it plays before any FTP
                    // download has finished.
                    player.Source = VideoSource.FromResource("Intro.mp4");
                    player.Play();
                }

                WriteLog("test logs");

            }
            catch (Exception ex)
            {
                LogError("ExecuteVideoFlow: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns false so it runs only once: it starts a local video if one is ready, then runs
        /// Refresh, which authenticates on the first call.
        /// </summary>
        bool TimerElapsedOnce()
        {
            Player_UpdateStatus(null, null);
            TimerElapsed();
            return false;
        }

        /// <summary>
        /// Repeats every 60 seconds in both branches. When offline, ShowVideoPlayer(false) still
        /// plays cached videos if LocalStorage has any, and only hides the player when it has none.
        /// </summary>
        bool TimerElapsedFTPSync()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                lbl.Text = "No internet at the moment.";
                ShowVideoPlayer(false);
                return true;
            }

            TimerElapsed();
            return true;
        }

        //Thumbnail
        bool timerThumbnail()
        {
            // PostScreenShot is async void and is not awaited; the timer keeps running whatever
            // the upload result. Refresh also starts this callback on its own interval after
            // authentication.
            PostScreenShot();
            return true;
        }

        /// <summary>
        /// Runs the keep-alive on the thread pool so the blocking HTTP wait inside KeepAlive does
        /// not stall the timer's thread.
        /// </summary>
        bool timerKeepAlive()
        {
            KeepAliveAsync();
            return true;
        }

        public async Task KeepAliveAsync()
        {
            await Task.Run(delegate {
                KeepAlive();
            });
        }

        /// <summary>
        /// Calls the PlayerKeepAlive procedure with the escaped ID, waits for the reply and ignores
        /// it; failures are only logged.
        /// </summary>
        void KeepAlive()
        {
            try
            {
                string SQL = string.Format("CALL `PlayerKeepAlive`('{0}');", EscapeSql(_ConnectionID));
                Task.Run(() => GetJSON(SQL)).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                LogError("KeepAlive: " + ex.Message);
            }
        }

        /// <summary>
        /// Does nothing while offline, before authentication, or when no file has been played yet.
        /// Otherwise the native layer captures a frame of activeFile at the current position, the
        /// frame is written to a temporary JPEG, uploaded with FTP STOR, and the JPEG is deleted.
        /// For remote path "/public_html/x" and player 7, the upload goes to the FTP server plus
        /// "/public_html/x/7/thumbnail/thumbnail.jpg", replacing the previous thumbnail.
        /// </summary>
        async void PostScreenShot()
        {
            try
            {
                if (Connectivity.NetworkAccess != NetworkAccess.Internet || string.IsNullOrEmpty(_FTPUsername) || string.IsNullOrEmpty(activeFile))
                {
                    return;
                }

                byte[] imgSrc = DependencyService.Get<INativeFeatures>().CaptureScreenAsync(activeFile, player.Position.TotalMilliseconds);

                // A fixed name in the video folder, so each capture overwrites the last one; if
                // the upload throws, the file stays until the next capture or folder cleanup.
                string localFilePath = Path.Combine(_LocalVideoPath, "uploaded87yhr54" + ".jpg");

                File.WriteAllBytes(localFilePath, imgSrc);

                string fileUrl = _FTPServer + _RemotePath + "/" + _PlayerID.ToString() + "/thumbnail/thumbnail.jpg";

                using (var client = new WebClient())
                {
                    client.Credentials = new NetworkCredential(_FTPUsername, _FTPPassword);
                    await client.UploadFileTaskAsync(new Uri(fileUrl), "STOR", localFilePath);
                }

                if (File.Exists(localFilePath))
                {
                    File.Delete(localFilePath);
                }

                return;
            }
            catch (Exception ex)
            {
                LogError("PostScreenShot: " + ex.Message);
            }
        }

        bool TimerElapsed()
        {

            Refresh();
            return true;
        }

        /// <summary>
        /// Sends an FTP SIZE request and passes the byte count to the native HasSufficientMemory
        /// check. Any WebException, such as a missing file or refused login, returns false, which
        /// the caller reports as a file too large for the device.
        /// </summary>
        async Task<bool> HasSufficientMemory(string fileUrl, NetworkCredential credentials)
        {

            FtpWebRequest sizeRequest = (FtpWebRequest)WebRequest.Create(fileUrl);
            sizeRequest.Method = WebRequestMethods.Ftp.GetFileSize;
            sizeRequest.Credentials = credentials;
            try
            {
                using (FtpWebResponse response = await sizeRequest.GetResponseAsync() as FtpWebResponse)
                {
                    var fileSize = response.ContentLength;
                    bool hasSufficientMemory = DependencyService.Get<INativeFeatures>().HasSufficientMemory(fileSize);
                    return hasSufficientMemory;
                }
            }
            catch (WebException)
            {
                return false;
            }

        }

        /// <summary>
        /// Lists the player's FTP folder, downloads at most one new .mp4 per call, and prunes local
        /// videos that are no longer listed. A listing failure is logged, leaving lines empty and
        /// isListed false, so nothing is downloaded or pruned. The download loop returns right
        /// after its first new video, so further videos arrive on later sync ticks. The
        /// IsDownloading check comes after the listing, so an overlapping call still writes its
        /// listing to the audit log before it stops.
        /// </summary>
        async Task DownloadFtpDirectory(string url, NetworkCredential credentials, string localPath)
        {
            try
            {
                var lines = new List<string>();
                bool isListed = false;

                try
                {
                    FtpWebRequest listRequest = (FtpWebRequest)WebRequest.Create(url);
                    // LIST returns one text line per entry; the parsing below expects the "date
                    // time <DIR>|size name" layout, where the third token is either "<DIR>" or a
                    // byte count.
                    listRequest.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
                    listRequest.Credentials = credentials;

                    using (FtpWebResponse listResponse = (FtpWebResponse)await listRequest.GetResponseAsync())
                    using (Stream listStream = listResponse.GetResponseStream())
                    using (StreamReader listReader = new StreamReader(listStream))
                    {
                        // The whole listing is read before any parsing, so the FTP response is
                        // closed before any further request is made.
                        while (!listReader.EndOfStream)
                        {

                            var line = await listReader.ReadLineAsync();
                            lines.Add(line);
                        }
                    }
                    isListed = true;

                }
                catch (Exception ex)
                {
                    LogError("DownloadFtpDirectory: " + ex.Message);
                }

                // This pass only logs file names; a line with too few tokens throws here, and the
                // empty catch swallows it.
                try
                {
                    LogAudit("DownloadFtpDirectory ");

                    foreach (string line in lines)
                    {
                        string[] tokens = line.Split(new[] { ' ' }, 9, StringSplitOptions.RemoveEmptyEntries);

                        if (tokens[2] != "<DIR>")
                        {
                            string name = tokens[3];

                            LogAudit("DownloadFtpDirectory file seen: " + name);
                        }
                    }

                }
                catch (Exception)
                {
                }

                if (IsDownloading)
                {
                    return;
                }

                // An empty list covers both an empty folder and a failed listing.
                if (lines == null || lines.Count == 0)
                {
                    UpdateLabel("Nothing Scheduled.");
                }

                foreach (string line in lines)
                {
                    // The split is capped at 9 tokens on spaces; the name is taken from the last
                    // token.
                    string[] tokens = line.Split(new[] { ' ' }, 9, StringSplitOptions.RemoveEmptyEntries);

                    if (tokens[2] != "<DIR>")
                    {
                        string name = tokens[tokens.Length - 1];

                        string localFilePath = Path.Combine(localPath, name);
                        // Path.Combine joins the folder URL and the file name with the platform
                        // directory separator; with '/', "…/7/files" and "a.mp4" give
                        // "…/7/files/a.mp4".
                        string fileUrl = Path.Combine(url, name);

                        LogAudit("DownloadFtpDirectory file seen: " + name);

                        // The SIZE check runs for every file entry, .mp4 or not, so each sync
                        // makes one FTP request per listed file.
                        bool hasSufficientMemory = await HasSufficientMemory(fileUrl, credentials);
                        if (!hasSufficientMemory)
                        {
                            string msg = "Problem with file " + name + ". It might be too large for your playback device.";

                            UpdateLabel(msg);
                            LogError(msg);
                        }

                        if (name.EndsWith(".mp4") && hasSufficientMemory)
                        {
                            // LocalStorage tracks videos by name, so a recorded name is not
                            // downloaded again even if its file has since been deleted.
                            if (!LocalStorage.IsVideoExist(name))
                            {
                                LogAudit("DownloadFtpDirectory video " + name + " does not exist locally. Going to download. ");

                                WebClient request = new WebClient();
                                request.Credentials = credentials;

                                // Set before the first await, so a sync that starts during the
                                // transfer returns at the IsDownloading check.
                                IsDownloading = true;
                                UpdateLabel("Loading Videos...");

                                LogAudit("DownloadFtpDirectory downloading " + fileUrl);

                                // The whole file is held in memory before it is written to disk.
                                byte[] newFileData = await request.DownloadDataTaskAsync(fileUrl);

                                // If a file with this name already exists on disk, it is kept and
                                // the new bytes are dropped; the name is still recorded below.
                                if (!File.Exists(localFilePath))
                                {
                                    try
                                    {
                                        LogAudit("Start DownloadFtpDirectory writing locally as " + localFilePath);
                                        File.WriteAllBytes(localFilePath, newFileData);
                                        LogAudit("Completed DownloadFtpDirectory writing locally as " + localFilePath);
                                    }
                                    catch (Exception)
                                    {
                                        LogAudit("Exception while wrtting file");
                                        // Removes a partly written file, then rethrows; the outer
                                        // catch logs the error and clears IsDownloading.
                                        File.Delete(localFilePath);
                                        throw;
                                    }
                                }

                                LogAudit("DownloadFtpDirectory saving video info ");

                                LocalStorage.SaveVideo(name);
                                IsDownloading = false;

                                LogAudit("DownloadFtpDirectory video download " + name + " ready! ");


                                // Prunes only after a successful listing, so a failed listing
                                // never sends an empty name list to LocalStorage.DeleteVideos.
                                if (isListed)
                                {
                                    deleteNotSyncedFiles(lines, localPath);
                                }

                                // Lets an idle or paused player start the new video at once.
                                Player_UpdateStatus(null, null);

                                return;
                            }
                            else
                            {
                                LogAudit("DownloadFtpDirectory video does exist locally. " + name);
                                Player_UpdateStatus(null, null);
                            }
                        }
                    }
                }

                // This point is reached when every listed .mp4 is already stored or was skipped,
                // so pruning runs here as well.
                if (isListed)
                {
                    deleteNotSyncedFiles(lines, localPath);
                }
            }
            catch (Exception ex)
            {
                LogError("DownloadFtpDirectory error: " + ex.Message);
                // Cleared here so one failed transfer does not block every later sync.
                IsDownloading = false;
            }
        }

        /// <summary>
        /// Collects the .mp4 names in the listing, using the same token rules as
        /// DownloadFtpDirectory, and asks LocalStorage.DeleteVideos to remove stored videos in
        /// localPath that are not among them. Any parse or delete error is logged, and nothing is
        /// removed.
        /// </summary>
        void deleteNotSyncedFiles(List<string> newFiles, string localPath)
        {
            try
            {
                var newFilesList = new List<string>();
                foreach (string line in newFiles)
                {
                    string[] tokens = line.Split(new[] { ' ' }, 9, StringSplitOptions.RemoveEmptyEntries);

                    if (tokens[2] != "<DIR>")
                    {
                        string name = tokens[tokens.Length - 1];

                        if (name.EndsWith(".mp4"))
                        {
                            newFilesList.Add(name);
                        }
                    }
                }

                LocalStorage.DeleteVideos(newFilesList, localPath);
            }
            catch (Exception ex)
            {
                LogError("deleteNotSyncedFiles: " + ex.Message);
            }
        }

        /// <summary>
        /// Passing true shows the player and hides the label grid. Passing false hides the player
        /// only when LocalStorage has no video; otherwise it tries to play one, so cached content
        /// keeps running while offline or unlisted. The toggle runs on the main thread and only
        /// when the visibility actually changes.
        /// </summary>
        void ShowVideoPlayer(bool status)
        {


            try
            {
                if (!status && LocalStorage.IsAnyVideoAvailable())
                {
                    Player_UpdateStatus(null, null);
                    return;
                }

                Device.BeginInvokeOnMainThread(() =>
                        {
                            if (player.IsVisible != status)
                            {
                                player.IsVisible = status;
                                lblGrd.IsVisible = !status;
                            }
                        });
            }
            catch (Exception ex)
            {
                LogError("ShowVideoPlayer: " + ex.Message);
            }
        }

        /// <summary>
        /// Marshals the label update to the main thread, because it is called from async download
        /// code and timers.
        /// </summary>
        void UpdateLabel(string msg)
        {
            try
            {

                Device.BeginInvokeOnMainThread(() =>
                         {
                             lbl.Text = msg;
                         });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Serves both as the player's event handler and as a direct "play something if idle" call
        /// with a null sender. A paused player always loads the next video; a direct call loads one
        /// whenever the player is not already playing. If the recorded file is missing, its record
        /// is removed and the method returns without trying another video, so the next trigger
        /// makes the next attempt.
        /// </summary>
        void Player_UpdateStatus(object sender, EventArgs e)
        {            
            try
            {
                if (player.Status == VideoStatus.Paused || (sender == null && player.Status != VideoStatus.Playing))
                {
                    string videoName = LocalStorage.GetVideo();
                    if (videoName != null)
                    {                        
                        // Builds the path from the documents folder, the same folder that
                        // ExecuteVideoFlow assigns to _LocalVideoPath.
                        var lpath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), videoName);
                        if (!File.Exists(lpath))
                        {
                            LogAudit("File not found in specified path: " + lpath);                            
                            LocalStorage.DeleteVideo(videoName);
                            return;
                        }

                        // Recorded for PostScreenShot, which captures frames from this file.
                        activeFile = lpath;
                        ShowVideoPlayer(true);
                        player.Source = VideoSource.FromFile(lpath);
                        player.Play();
                    }
                    else
                    {
                        ShowVideoPlayer(false);
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("Player_UpdateStatus: " + ex.Message);
            }
        }

        void WriteLog(string msg)
        {
        }

        /// <summary>
        /// Deletes every top-level file in the video folder but leaves subfolders alone. Each file
        /// has its own try block, so one file that cannot be deleted does not stop the rest.
        /// </summary>
        void CleanLocalVideoFolder()
        {
            try
            {

                LogAudit("CleanLocalVideoFolder");
            }
            catch (Exception)
            {
            }

            try
            {
                if (_LocalVideoPath != null)
                {
                    foreach (string filename in Directory.GetFiles(
                                _LocalVideoPath, "*.*", SearchOption.TopDirectoryOnly))
                    {
                        try
                        {
                            LogMessageToFile("Log delete 1 " + filename);
                            File.Delete(filename);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("CleanLocalVideoFolder: " + ex.Message);
            }

        }

        /// <summary>
        /// Has the System.Timers ElapsedEventHandler signature; when the ID is listed, it continues
        /// with StartAfterConnectionOK.
        /// </summary>
        private void OntmrLookupConnectionIDEvent(Object source, ElapsedEventArgs e)
        {
            Console.WriteLine("Raised: {0}", e.SignalTime);
            if (ConnectionIDListed())
            {
                StartAfterConnectionOK();
            }
        }

        /// <summary>
        /// _IntroFile starts as "" rather than null, so the PlayIntro branch is taken unless the
        /// field is set to null. Both branches end in Refresh.
        /// </summary>
        private void StartAfterConnectionOK()
        {
            LogAudit("StartAfterConnectionOK 1");

            LogAudit("StartAfterConnectionOK 2");

            if (_IntroFile != null)
            {
                LogAudit("StartAfterConnectionOK 3");
                _IntroPlaying = true;
                PlayIntro();
            }
            else
            {
                LogAudit("StartAfterConnectionOK 4");
                Refresh();
            }
        }

        /// <summary>
        /// Before authentication it calls Authenticate, which also runs the first sync. If the ID
        /// still has no row, it returns and retries on the next tick. After the first success it
        /// starts the thumbnail and keep-alive timers using the server's intervals in seconds; for
        /// example, "45" gives 45000 ms, and null or "0" gives 30000 ms. Because _PlayerID is then
        /// set, later calls only sync.
        /// </summary>
        private void Refresh()
        {
            if (_PlayerID == -1)
            {
                //Not logged in, yet
                Authenticate();
                if (_PlayerID == -1)
                {
                    return;
                }

                #region "Initiate Upload Screenshots"

                Device.StartTimer(TimeSpan.FromMilliseconds((_IntervalThumbnailUpload == null || string.Compare(_IntervalThumbnailUpload, "0") == 0 ? 30000 : int.Parse(_IntervalThumbnailUpload) * 1000)), timerThumbnail);
                Device.StartTimer(TimeSpan.FromMilliseconds((_IntervalKeepAlive == null || string.Compare(_IntervalKeepAlive, "0") == 0 ? 30000 : int.Parse(_IntervalKeepAlive) * 1000)), timerKeepAlive);


                #endregion
            }
            else
            {
                sync(_PlayerID, _FTPServer, _FTPUsername, _FTPPassword, _LocalVideoPath, _RemotePath);
            }
        }

        /// <summary>
        /// Runs Authenticate on the thread pool and returns the customer ID as a string, or null.
        /// </summary>
        public async Task<string> InitializeAsync()
        {
            var result = await Task.Run(() => Authenticate());
            return result;
        }

        /// <summary>
        /// Loads the first player row for this ID into the customer, player and FTP fields, reports
        /// the device to PlayerLogOn, and starts a sync. It returns the customer ID, or null when
        /// there is no row or a step throws.
        /// </summary>
        private string Authenticate()
        {
            try
            {
                this.LogAudit("Authenticate");
            }
            catch (Exception)
            {
            }

            try
            {
                string SQL = "SELECT * FROM vw_GetPlayers where ConnectionID='" + EscapeSql(_ConnectionID) + "'";

                var result = Task.Run(() => GetJSON(SQL)).GetAwaiter().GetResult();
                DataTable resultDt = ConvertJsonStringToDataSet(result);

                if (resultDt.Rows.Count > 0)
                {
                    _CustomerID = Convert.ToInt32(resultDt.Rows[0]["CustomerID"]);
                    _PlayerID = Convert.ToInt32(resultDt.Rows[0]["PlayerID"]);
                    _FTPServer = resultDt.Rows[0]["FTPServer"].ToString();
                    _FTPUsername = resultDt.Rows[0]["FTPUsername"].ToString();
                    _FTPPassword = resultDt.Rows[0]["FTPPassword"].ToString();
                    _FTPPath = resultDt.Rows[0]["FTPPath"].ToString();
                    _RemotePath = resultDt.Rows[0]["PlayerPath"].ToString();

                    if (!_FTPServer.ToLower().StartsWith("ftp://"))
                    {
                        _FTPServer = "ftp://" + _FTPServer;
                    }

                    // For example, "/abc" becomes "/public_html/abc"; the check includes the
                    // trailing slash.
                    if (!_RemotePath.StartsWith("/public_html/"))
                    {
                        _RemotePath = "/public_html" + _RemotePath;
                    }

                    String SoftwareVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    String Platform = "3";
                    // Page size in device-independent units; Xamarin.Forms reports -1 before the
                    // page has been laid out.
                    int ScreenResolutionWidth = Convert.ToInt32(Application.Current.MainPage.Width);
                    int ScreenResolutionHeight = Convert.ToInt32(Application.Current.MainPage.Height);

                    PlayerLogOn(SoftwareVersion, Platform, ScreenResolutionWidth, ScreenResolutionHeight);

                    // sync is async void, so Authenticate returns before the download finishes.
                    sync(_PlayerID, _FTPServer, _FTPUsername, _FTPPassword, _LocalVideoPath, _RemotePath);

                    return _CustomerID.ToString();
                }
            }
            catch (Exception ex)
            {
                LogMessageToFile("Authenticate error: " + ex.Message);
                LogError("Authenticate: " + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Calls PlayerLogOn with five input values and five output variables, then selects those
        /// outputs in the same batch, so the reply carries one row with the background colour,
        /// intervals, license-check interval and debug flag. An IsDebug value of "1" turns audit
        /// logging on; any other value turns it off.
        /// </summary>
        private void PlayerLogOn(string SoftwareVersion, string Platform, int ScreenResolutionWidth, int ScreenResolutionHeight)
        {
            try
            {
                this.LogAudit("PlayerLogOn");
            }
            catch (Exception)
            {
            }

            try
            {
                string SQL = string.Format("CALL `PlayerLogOn`('{0}', '{1}', '{2}', '{3}', '{4}', @p5, @p6, @p7, @p8, @p9); SELECT @p5 AS `BackGround`, @p6 AS `IntKeepAlive`, @p7 AS `IntThumbnailUpload`, @p8 AS `IntLicenseCheck`, @p9 AS `IsDebug`;", EscapeSql(_ConnectionID), EscapeSql(SoftwareVersion), EscapeSql(Platform), ScreenResolutionWidth, ScreenResolutionHeight);
                var result = Task.Run(() => GetJSON(SQL)).GetAwaiter().GetResult();
                DataTable dt = ConvertJsonStringToDataSet(result);

                if (dt != null && dt.Rows.Count > 0)
                {
                    _BackGroundColor = dt.Rows[0]["BackGround"].ToString();
                    _IntervalKeepAlive = dt.Rows[0]["IntKeepAlive"].ToString();
                    _IntervalThumbnailUpload = dt.Rows[0]["IntThumbnailUpload"].ToString();
                    _IntervalLicenseCheck = dt.Rows[0]["IntLicenseCheck"].ToString();

                    if (Convert.ToString(dt.Rows[0]["IsDebug"]) == "1")
                    {
                        IsDebugging = true;
                    }
                    else
                    {
                        IsDebugging = false;
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("PlayerLogOn: " + ex.Message);
            }
        }

        /// <summary>
        /// Registered with the App in the constructor. It calls PlayerLogOff for this ID and blocks
        /// until the reply arrives.
        /// </summary>
        public void LogOff()
        {
            try
            {
                this.LogAudit("PlayerLogOff");
            }
            catch (Exception)
            {
            }

            try
            {
                string SQL = string.Format("CALL `PlayerLogOff`('{0}');", EscapeSql(_ConnectionID));
                Task.Run(() => GetJSON(SQL)).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                LogError("PlayerLogOff: " + ex.Message);
            }
        }

        /// <summary>
        /// Marks the sync start on the server, downloads from
        /// "&lt;server&gt;&lt;remote&gt;/&lt;player&gt;/files", then marks the stop. Each step has
        /// its own try block, so PlayerStopSync is still sent after a failed download. The URL is
        /// built from the fields, not from the parameters.
        /// </summary>
        private async void sync(int playerid, string ftpserver, string username, string password, string localpath, string remotepath)
        {
            try
            {
                string SQL = string.Format("CALL `PlayerStartSync`('{0}');", EscapeSql(_ConnectionID));
                Task.Run(() => GetJSON(SQL)).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                this.LogError("Sync 1: " + ex.Message);
            }

            try
            {
                NetworkCredential credentials = new NetworkCredential(_FTPUsername, _FTPPassword);

                await DownloadFtpDirectory(_FTPServer + _RemotePath + "/" + _PlayerID.ToString() + "/files", credentials, _LocalVideoPath);
            }
            catch (Exception ex)
            {
                this.LogError("Sync 2: " + ex.Message);
            }

            try
            {
                string SQL = string.Format("CALL `PlayerStopSync`('{0}');", EscapeSql(_ConnectionID));
                Task.Run(() => GetJSON(SQL)).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                this.LogError("Sync 3: " + ex.Message);
            }
        }

        private void PlayIntro()
        {
            Refresh();
        }

        /// <summary>
        /// Returns true only when the player query returns at least one row. A null HTTP reply
        /// makes the parser throw, which is logged and gives false, the same result as an unlisted
        /// ID.
        /// </summary>
        public bool ConnectionIDListed()
        {
            try
            {
                string SQL = "SELECT * FROM vw_GetPlayers where ConnectionID='" + EscapeSql(_ConnectionID) + "'";

                var result = Task.Run(() => GetJSON(SQL)).GetAwaiter().GetResult();
                DataTable dt = ConvertJsonStringToDataSet(result);

                if (dt != null && dt.Rows.Count > 0)
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                this.LogError("ConnectionIDListed: " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Waits 18 seconds, applies the clock and ticker settings once, then waits until the next
        /// whole minute and refreshes them every 60 seconds. For example, at 10:15:42.6 the next
        /// minute is 10:16:00; the 17.4-second gap rounds to 17 in Convert.ToInt32, so the
        /// repeating timer starts at about 10:15:59.6.
        /// </summary>
        private async void SetupClockTickerTimer()
        {
            await Task.Delay(18000);

            GetClockInfo();

            DateTime now = DateTime.Now;
            DateTime minutePlus = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0).AddMinutes(1);

            await Task.Delay(TimeSpan.FromSeconds(Convert.ToInt32(minutePlus.Subtract(now).TotalSeconds)));
            Device.StartTimer(TimeSpan.FromSeconds(60), GetClockInfo);
        }

        /// <summary>
        /// Queries the player row again, deserializes the same reply into PlayerModel, and takes
        /// its first item. If ShowClock is "1", it styles and places lblClock; otherwise it hides
        /// the clock and stops its timer. The ticker is updated after that in the same try block,
        /// so an exception while styling the clock also skips the ticker update. Returning true
        /// keeps the minute timer running.
        /// </summary>
        private bool GetClockInfo()
        {
            try
            {
                string SQL = "SELECT * FROM vw_GetPlayers where ConnectionID='" + EscapeSql(_ConnectionID) + "'";
                var result = Task.Run(() => GetJSON(SQL)).GetAwaiter().GetResult();
                DataTable dt = ConvertJsonStringToDataSet(result);

                // An unlisted ID or an empty reply keeps the current clock and ticker, and keeps
                // the timer running.
                if (dt == null || dt.Rows.Count == 0)
                    return true;

                playerClockObj = JsonConvert.DeserializeObject<PlayerModelRoot>(result).data.FirstOrDefault();
                if (playerClockObj != null && playerClockObj.ShowClock.Trim() == "1")
                {
                    SetClockVisibility(true);
                    lblClock.FontSize = Convert.ToDouble(playerClockObj.ClockFontSize.Trim());
                    lblClock.TextColor = Color.FromHex(playerClockObj.ClockColor.Trim());
                    lblClock.BackgroundColor = playerClockObj.ClockBackColor == null ? Color.Transparent : Color.FromHex(Convert.ToString(playerClockObj.ClockBackColor).Trim());

                    // Margin and padding are comma lists read as left, top, right, bottom in the
                    // Thickness order; for example, "10,5,10,5". A list with fewer than four parts
                    // throws.
                    var margin = playerClockObj.ClockMargin.Split(',');
                    var padding = playerClockObj.ClockPadding.Split(',');
                    lblClock.Margin = new Thickness(Convert.ToDouble(margin[0].Trim()), Convert.ToDouble(margin[1].Trim()), Convert.ToDouble(margin[2].Trim()), Convert.ToDouble(margin[3].Trim()));
                    lblClock.Padding = new Thickness(Convert.ToDouble(padding[0].Trim()), Convert.ToDouble(padding[1].Trim()), Convert.ToDouble(padding[2].Trim()), Convert.ToDouble(padding[3].Trim()));
                    lblClock.FontFamily = playerClockObj.ClockFont.Trim();

                    // Codes 1 and 3 give 24-hour time without and with seconds; codes 2 and 4 give
                    // 12-hour time with AM/PM, without and with seconds.
                    int clockTimeFormat = Convert.ToInt32(playerClockObj.ClockFormat.Trim());
                    if (clockTimeFormat == 1)
                        timeFormat = "HH:mm";
                    else if (clockTimeFormat == 2)
                        timeFormat = "h:mm tt";
                    else if (clockTimeFormat == 3)
                        timeFormat = "HH:mm:ss";
                    else if (clockTimeFormat == 4)
                        timeFormat = "h:mm:ss tt";

                    // Positions 1 to 3 are top-left, top-centre and top-right; 4 to 6 are the same
                    // along the bottom. Any other value keeps the previous placement.
                    int clockPosition = Convert.ToInt32(playerClockObj.ClockPosition.Trim());
                    if (clockPosition == 1)
                    {
                        lblClock.HorizontalOptions = new LayoutOptions(LayoutAlignment.Start, true);
                        lblClock.VerticalOptions = new LayoutOptions(LayoutAlignment.Start, true);
                    }
                    else if (clockPosition == 2)
                    {
                        lblClock.HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, true);
                        lblClock.VerticalOptions = new LayoutOptions(LayoutAlignment.Start, true);
                    }
                    else if (clockPosition == 3)
                    {
                        lblClock.HorizontalOptions = new LayoutOptions(LayoutAlignment.End, true);
                        lblClock.VerticalOptions = new LayoutOptions(LayoutAlignment.Start, true);
                    }
                    else if (clockPosition == 4)
                    {
                        lblClock.HorizontalOptions = new LayoutOptions(LayoutAlignment.Start, true);
                        lblClock.VerticalOptions = new LayoutOptions(LayoutAlignment.End, true);
                    }
                    else if (clockPosition == 5)
                    {
                        lblClock.HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, true);
                        lblClock.VerticalOptions = new LayoutOptions(LayoutAlignment.End, true);
                    }
                    else if (clockPosition == 6)
                    {
                        lblClock.HorizontalOptions = new LayoutOptions(LayoutAlignment.End, true);
                        lblClock.VerticalOptions = new LayoutOptions(LayoutAlignment.End, true);
                    }

                    // Clearing isClockTimerRunning in the else branch makes UpdateClockUI return
                    // false, which ends its timer; resetting isTimerCreated lets a later "1" start
                    // a new one.
                    clockUpdateTimeInterval = 1000;
                    isClockTimerRunning = true;

                    if (!isTimerCreated)
                        Device.StartTimer(TimeSpan.FromMilliseconds(clockUpdateTimeInterval), UpdateClockUI);
                    isTimerCreated = true;
                }
                else
                {
                    SetClockVisibility(false);
                    isClockTimerRunning = false;
                    isTimerCreated = false;
                }

                UpdateTickerSettings();
            }
            catch (Exception ex)
            {
                this.LogError("ConnectionIDListed: " + ex.Message);
            }

            return true;
        }

        /// <summary>
        /// Runs on the main thread and only sets IsVisible when it differs from the requested
        /// value.
        /// </summary>
        private void SetClockVisibility(bool shouldShow)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (lblClock.IsVisible != shouldShow)
                        lblClock.IsVisible = shouldShow;
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private void SetTickerVisibility(bool shouldShow)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (tickerContentView.IsVisible != shouldShow)
                        tickerContentView.IsVisible = shouldShow;
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Writes the current time in timeFormat; it returns isClockTimerRunning, which decides
        /// whether the timer keeps going.
        /// </summary>
        private bool UpdateClockUI()
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    lblClock.Text = DateTime.Now.ToString(timeFormat);
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return isClockTimerRunning;
        }

        /// <summary>
        /// Applies the ticker style from playerClockObj and starts or redirects the scrolling.
        /// TickerDirection "1" scrolls left to right and "2" right to left. runningDirection is the
        /// code of the current direction (isR2L false gives 1). If the code changes while
        /// scrolling, isAnimating is cleared and isR2L is flipped; the block below then starts the
        /// other direction and sets the old direction's flag to false, so the old timer ends at its
        /// next tick. For example, while scrolling left to right, a "2" starts right-to-left
        /// scrolling and stops the left-to-right timer.
        /// </summary>
        private void UpdateTickerSettings()
        {
            try
            {
                if (playerClockObj != null && playerClockObj.ShowTicker.Trim() == "1")
                {
                    SetTickerVisibility(true);
                    tickerLabel.FontSize = Convert.ToDouble(playerClockObj.TickerFontSize.Trim());
                    tickerLabel.TextColor = Color.FromHex(playerClockObj.TickerColor.Trim());
                    tickerContentView.BackgroundColor = playerClockObj.TickerBackColor == null ? Color.Transparent : Color.FromHex(playerClockObj.TickerBackColor.Trim());

                    var margin = playerClockObj.TickerMargin.Split(',');
                    var padding = playerClockObj.TickerPadding.Split(',');
                    tickerLabel.Margin = new Thickness(Convert.ToDouble(margin[0].Trim()), Convert.ToDouble(margin[1].Trim()), Convert.ToDouble(margin[2].Trim()), Convert.ToDouble(margin[3].Trim()));
                    tickerLabel.Padding = new Thickness(Convert.ToDouble(padding[0].Trim()), Convert.ToDouble(padding[1].Trim()), Convert.ToDouble(padding[2].Trim()), Convert.ToDouble(padding[3].Trim()));
                    tickerLabel.FontFamily = playerClockObj.TickerFont.Trim();

                    // Division by 10f keeps the fraction; for example, 25 gives 2.5 px per tick.
                    tickerSpeed = Convert.ToInt32(playerClockObj.TickerSpeed.Trim()) / 10f;

                    int tickerPosition = Convert.ToInt32(playerClockObj.TickerPosition.Trim());
                    // Position 1 places the ticker at the top and 2 at the bottom; any other value
                    // keeps the current placement.
                    if (tickerPosition == 1)
                    {
                        tickerScrollView.VerticalOptions = new LayoutOptions(LayoutAlignment.Start, true);
                    }
                    else if (tickerPosition == 2)
                    {
                        tickerScrollView.VerticalOptions = new LayoutOptions(LayoutAlignment.End, true);
                    }

                    if (playerClockObj.TickerText != tickerLabel.Text)
                    {
                        tickerLabel.Text = playerClockObj.TickerText;
                    }

                    int runningDirection = Convert.ToInt32(isR2L) + 1;
                    if (!isAnimating)
                    {
                        // Direction code minus one: 1 gives 0 (false) and any other code gives a
                        // non-zero value (true).
                        isR2L = Convert.ToBoolean(Convert.ToInt32(playerClockObj.TickerDirection.Trim()) - 1);
                    }

                    if (playerClockObj.TickerDirection.Trim() != runningDirection.ToString() && isAnimating)
                    {
                        //Refresh
                        isAnimating = !isAnimating;
                        isR2L = !isR2L;
                    }

                    if (!isAnimating)
                    {
                        isAnimating = true;
                        UpdateTickerText();

                        if (playerClockObj.TickerDirection.Trim() == "1")
                        {
                            L2RTimerEnabled = true;
                            R2LTimerEnabled = false;

                            StartAnimationLTR();
                        }
                        else
                        {
                            L2RTimerEnabled = false;
                            R2LTimerEnabled = true;
                            StartAnimationRTL();
                        }
                    }
                }
                else
                {
                    SetTickerVisibility(false);
                }
            }
            catch (Exception ex)
            {
                this.LogError("ConnectionIDListed: " + ex.Message);
            }
        }

        /// <summary>
        /// Posts the SQL text and a password as form fields to the database endpoint and returns
        /// the reply body without checking the HTTP status. The environment variables
        /// PLAYER_DB_PASSWORD and PLAYER_DB_URL override the built-in values. Any exception gives
        /// null, which makes ConvertJsonStringToDataSet throw, and callers catch and log that.
        /// </summary>
        private static async Task<string> GetJSON(string query)
        {
            try
            {
                LogMessageToFile("GetJSON: " + query);

                // These are process-wide ServicePointManager settings, set again before every
                // request.
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                Dictionary<string, string> formValues = new Dictionary<string, string>
                    {
                        { "password", Environment.GetEnvironmentVariable("PLAYER_DB_PASSWORD") ?? "YOUR_API_PASSWORD" },
                        { "query", query }
                    };
                var content = new FormUrlEncodedContent(formValues);

                using (var response = await httpClient.PostAsync(Environment.GetEnvironmentVariable("PLAYER_DB_URL") ?? "https://db.player-backend.example", content))
                {
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Doubles backslashes and single quotes for use inside single-quoted SQL literals; for
        /// example, a'b\c becomes a''b\\c. A null value stays null, and string.Format renders it as
        /// empty text.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Calls the LogEvent procedure with the fixed level 1 and no connection ID; it blocks
        /// until the reply arrives and ignores failures.
        /// </summary>
        private void LogEvent(string message)
        {
            try
            {
                string SQL = string.Format("CALL `LogEvent`('{0}', '{1}');", 1, EscapeSql(message));
                Task.Run(() => GetJSON(SQL)).GetAwaiter().GetResult();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sends a level-2 PlayerLogEvent for this ID whatever the IsDebugging value, and blocks
        /// until the reply arrives.
        /// </summary>
        private void LogError(string message)
        {
            try
            {
                string SQL = string.Format("CALL `PlayerLogEvent`('{0}', '{1}', '{2}');", EscapeSql(_ConnectionID), 2, EscapeSql(message));
                Task.Run(() => GetJSON(SQL)).GetAwaiter().GetResult();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sends a level-9 PlayerLogEvent only while IsDebugging is true, and blocks until the
        /// reply arrives.
        /// </summary>
        internal void LogAudit(string message)
        {

            try
            {
                if (IsDebugging)
                {
                    LogMessageToFile(message);

                    string SQL = string.Format("CALL `PlayerLogEvent`('{0}', '{1}', '{2}');", EscapeSql(_ConnectionID), 9, EscapeSql(message));
                    Task.Run(() => GetJSON(SQL)).GetAwaiter().GetResult();
                }
            }
            catch (Exception)
            {
            }
        }

        private static void LogMessageToFile(string LogMsg)
        {
        }

        /// <summary>
        /// Turns the reply object into XML under a "rootNode" wrapper, reads it into a DataSet, and
        /// returns the second inferred table, or null when fewer than two tables are inferred.
        /// TrimStart and TrimEnd remove all leading and trailing braces; for example, {"a":1}
        /// becomes { "rootNode": {"a":1} }. Any failure, including a null reply, is rethrown as an
        /// ArgumentException with the original message.
        /// </summary>
        public DataTable ConvertJsonStringToDataSet(string jsonString)
        {
            try
            {
                jsonString = "{ \"rootNode\": {" + jsonString.Trim().TrimStart('{').TrimEnd('}') + "} }";
                XmlDocument xd = JsonConvert.DeserializeXmlNode(jsonString);
                DataSet ds = new DataSet();
                ds.ReadXml(new XmlNodeReader(xd));

                if (ds != null && ds.Tables.Count > 1)
                {
                    return ds.Tables[1];
                }

                return null;
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Sets the ticker text on the main thread from playerClockObj.
        /// </summary>
        private void UpdateTickerText()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                tickerLabel.Text = playerClockObj.TickerText;
            });
        }

        /// <summary>
        /// Every 20 ms it moves the ticker stack left by tickerSpeed. When the size of the offset
        /// exceeds the stack's width, the stack jumps to the page's right edge. The timer runs
        /// while R2LTimerEnabled is true.
        /// </summary>
        async void StartAnimationRTL()
        {
            Device.StartTimer(TimeSpan.FromMilliseconds(20), () =>
            {
                stack.TranslationX -= tickerSpeed;
                if (Math.Abs(stack.TranslationX) > stack.Width)
                {
                    stack.TranslationX = Application.Current.MainPage.Width;
                }
                return R2LTimerEnabled;
            });
        }
        /// <summary>
        /// Every 20 ms it moves the stack right by tickerSpeed. Once it passes the page's width, it
        /// moves back to minus its own width, so it enters again from the left. The timer runs
        /// while L2RTimerEnabled is true.
        /// </summary>
        async void StartAnimationLTR()
        {
            Device.StartTimer(TimeSpan.FromMilliseconds(20), () =>
            {
                stack.TranslationX += tickerSpeed;
                if (stack.TranslationX > Application.Current.MainPage.Width)
                {
                    stack.TranslationX = -stack.Width;
                }
                return L2RTimerEnabled;
            });
        }
    }
}
