/*
 * Tests MarqueeBehavior on a strip 200 wide with a page 500 wide. The strip should move left in
 * steps of 5, re-enter from the right near the page width, keep moving, and stop once the behavior
 * is removed.
 */
using System.Threading;
using VideoPlayerDemos;
using Xamarin.Forms;

namespace PlayerTests
{
    [Collection("Forms in this process")]
    public class MarqueeBehaviorTests
    {
        [Fact]
        public void StripMovesLeftReentersAtPageWidthAndStopsWhenDetached()
        {
            StackLayout strip = Platform.Invoke(() =>
            {
                var stack = new StackLayout();
                // Gives the strip its width of 200 before the behavior is attached.
                stack.Layout(new Rectangle(0, 0, 200, 10));
                stack.Behaviors.Add(new MarqueeBehavior { PageWidth = 500 });
                return stack;
            });
            double x = 0;
            Wait.Until(() => (x = Platform.Invoke(() => strip.TranslationX)) != 0, 20, "no move");
            Assert.InRange(x, -200, -5);
            // Each move is expected to be a whole step of 5.
            Assert.Equal(0, x % 5);
            Wait.Until(() => (x = Platform.Invoke(() => strip.TranslationX)) > 0, 20, "no re-entry");
            Assert.InRange(x, 400, 500);
            Wait.Until(() => Platform.Invoke(() => strip.TranslationX) < x, 5, "no move after re-entry");
            // Detached, it moves at most once more, on a tick already due.
            Platform.Invoke(() => strip.Behaviors.Remove(strip.Behaviors[0]));
            // The first pause lets a tick that is already due run; after it, the second pause must
            // show no change.
            Thread.Sleep(300);
            x = Platform.Invoke(() => strip.TranslationX);
            Thread.Sleep(300);
            Assert.Equal(x, Platform.Invoke(() => strip.TranslationX));
        }
    }
}
