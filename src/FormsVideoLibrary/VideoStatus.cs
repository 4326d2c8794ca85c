/*
 * The three states a VideoPlayer's Status can take.
 */
namespace FormsVideoLibrary
{
    public enum VideoStatus
    {
        NotReady,
        Playing,
        Paused
    }
}
