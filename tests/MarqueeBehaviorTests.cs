using VideoPlayerDemos;
using Xamarin.Forms;

namespace PlayerTests
{
    [Collection("Forms in this process")]
    public class MarqueeBehaviorTests
    {
        [Fact]
        public void StripMovesLeftAndReentersAtPageWidth()
        {
            StackLayout strip = Platform.Invoke(() =>
            {
                var stack = new StackLayout();
                stack.Layout(new Rectangle(0, 0, 200, 10));
                stack.Behaviors.Add(new MarqueeBehavior { PageWidth = 500 });
                return stack;
            });
            double x = 0;
            Wait.Until(() => (x = Platform.Invoke(() => strip.TranslationX)) != 0, 20, "no move");
            Assert.InRange(x, -200, -5);
            Assert.Equal(0, x % 5);
            Wait.Until(() => (x = Platform.Invoke(() => strip.TranslationX)) > 0, 20, "no re-entry");
            Assert.InRange(x, 400, 500);
            Wait.Until(() => Platform.Invoke(() => strip.TranslationX) < x, 5, "no move after re-entry");
        }
    }
}
