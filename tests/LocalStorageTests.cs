/*
 * Tests the list of video names kept by LocalStorage: saving, rotating through the names, checking
 * whether a name exists, and deleting. Each test saves names and then reads them back through the
 * same class's getters. The deletion test also checks which files remain in a temporary folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VideoPlayerDemos;
using Xamarin.Forms;

namespace PlayerTests
{
    [Collection("Forms in this process")]
    public class LocalStorageTests
    {
        /// <summary>
        /// xUnit builds the class once per test, so a new Application is made on the main thread
        /// before each one; NamesRotateAndWrap expects no names at its start.
        /// </summary>
        public LocalStorageTests()
        {
            Platform.Invoke(() => new Application());
        }

        [Fact]
        public void NamesRotateAndWrap()
        {
            Assert.Null(LocalStorage.GetVideo());
            Assert.False(LocalStorage.IsAnyVideoAvailable());
            LocalStorage.SaveVideo("a.mp4");
            LocalStorage.SaveVideo("b.mp4");
            LocalStorage.SaveVideo("c.mp4");
            var played = new List<string>();
            for (int i = 0; i < 7; i++)
            {
                played.Add(LocalStorage.GetVideo());
            }
            // Three names over seven calls give a, b, c, then start again from a, so the seventh
            // call gives a.
            Assert.Equal(new[] { "a.mp4", "b.mp4", "c.mp4", "a.mp4", "b.mp4", "c.mp4", "a.mp4" }, played);
        }

        [Fact]
        public void NameIsSavedOnce()
        {
            LocalStorage.SaveVideo("a.mp4");
            LocalStorage.SaveVideo("a.mp4");
            LocalStorage.SaveVideo("b.mp4");
            Assert.True(LocalStorage.IsVideoExist("a.mp4"));
            Assert.False(LocalStorage.IsVideoExist("c.mp4"));
            // a was saved twice but is listed once, so the rotation is a, b, a rather than a, a,
            // b.
            Assert.Equal(new[] { "a.mp4", "b.mp4", "a.mp4" }, new[] { LocalStorage.GetVideo(), LocalStorage.GetVideo(), LocalStorage.GetVideo() });
        }

        [Fact]
        public void DeleteVideosDropsNamesGoneFromTheListAndTheirFiles()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            foreach (string name in new[] { "a.mp4", "b.mp4", "c.mp4" })
            {
                File.WriteAllText(Path.Combine(folder, name), name);
                LocalStorage.SaveVideo(name);
            }
            // Only b is in the list, so a and c lose both their names and their files while b
            // keeps both.
            LocalStorage.DeleteVideos(new List<string> { "b.mp4" }, folder);
            Assert.Equal(new[] { "b.mp4" }, Directory.GetFiles(folder, "*", SearchOption.TopDirectoryOnly).Select(Path.GetFileName));
            Assert.False(LocalStorage.IsVideoExist("a.mp4"));
            Assert.True(LocalStorage.IsVideoExist("b.mp4"));
            Assert.False(LocalStorage.IsVideoExist("c.mp4"));
        }

        [Fact]
        public void DeleteVideoDropsTheName()
        {
            LocalStorage.SaveVideo("a.mp4");
            LocalStorage.SaveVideo("b.mp4");
            LocalStorage.DeleteVideo("a.mp4");
            Assert.False(LocalStorage.IsVideoExist("a.mp4"));
            // With a gone, b is the only name left, so it comes first.
            Assert.Equal("b.mp4", LocalStorage.GetVideo());
            LocalStorage.DeleteVideo("b.mp4");
            Assert.False(LocalStorage.IsAnyVideoAvailable());
        }
    }
}
