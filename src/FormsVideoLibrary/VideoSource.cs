namespace FormsVideoLibrary
{
    /// <summary>
    /// What the player plays: a file on the device or a resource shipped with the app.
    /// </summary>
    public abstract class VideoSource
    {
        public static VideoSource FromFile(string file)
        {
            return new FileVideoSource { File = file };
        }

        public static VideoSource FromResource(string path)
        {
            return new ResourceVideoSource { Path = path };
        }
    }

    public class FileVideoSource : VideoSource
    {
        public string File { get; set; }
    }

    public class ResourceVideoSource : VideoSource
    {
        public string Path { get; set; }
    }
}
