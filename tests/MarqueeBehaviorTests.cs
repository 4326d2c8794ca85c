using System;
using System.Diagnostics;
using System.Threading;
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
                stack.Layout(new Rectangle(0, 0, 20, 10));
                stack.Behaviors.Add(new MarqueeBehavior { PageWidth = 500 });
                return stack;
            });
            double moved = WaitForTranslation(strip, x => x != 0);
            Assert.InRange(moved, -20, -5);
            Assert.Equal(0, moved % 5);
            Assert.InRange(WaitForTranslation(strip, x => x > 0), 400, 500);
        }

        private static double WaitForTranslation(StackLayout strip, Func<double, bool> condition)
        {
            var watch = Stopwatch.StartNew();
            double x;
            while (!condition(x = Platform.Invoke(() => strip.TranslationX)) && watch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(10);
            }
            return x;
        }
    }
}
