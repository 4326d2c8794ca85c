namespace VideoPlayerDemos
{
    /// <summary>
    /// What the page asks of the device; each platform registers its implementation with the
    /// DependencyService.
    /// </summary>
    public interface INativeFeatures
    {
        string GetDeviceId();

        /// <summary>
        /// Free memory in MB.
        /// </summary>
        int GetMemory();

        /// <summary>
        /// A JPEG of the video file's frame at the position.
        /// </summary>
        byte[] CaptureScreenAsync(string file, double positionMs);

        /// <summary>
        /// Whether the device has room for a file of this many bytes.
        /// </summary>
        bool HasSufficientMemory(long fileSize);
    }
}
