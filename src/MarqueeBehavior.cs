/*
 * Scrolls the StackLayout it is attached to leftward as a marquee, driven by a repeating platform
 * timer that starts on attach. Each 50 ms tick moves the layout 5 units, about 100 units a second.
 * Once it has moved its full width left, it jumps to PageWidth and scrolls in again from there.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
namespace VideoPlayerDemos
{
    /// <summary>
    /// Preserve keeps all members from being stripped by the linker.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class MarqueeBehavior : Behavior<StackLayout>
    {
        public static readonly BindableProperty PageWidthProperty = BindableProperty.Create("PageWidth", typeof(double), typeof(MarqueeBehavior));

        private StackLayout stack { get; set; }     

        /// <summary>
        /// Bindable, so a page can bind its width here. It sets where the layout restarts after
        /// scrolling off.
        /// </summary>
        public double PageWidth
		{
            get { return (double)GetValue(PageWidthProperty); }
            set { SetValue(PageWidthProperty, value); }
        }
        /// <summary>
        /// Each attach sets this flag to true again and starts another timer.
        /// </summary>
        bool isStartTimer;
        protected override void OnAttachedTo(StackLayout stackLayout)
        {
            base.OnAttachedTo(stackLayout);
            stack = stackLayout;
            isStartTimer = true;
            StartAnimation();

        }
        protected override void OnDetachingFrom(StackLayout stackLayout)
        {
            isStartTimer = false;
            base.OnDetachingFrom(stackLayout);
        }
        Label GetLabel()
        {
            Label label = new Label
            {
                FontSize = 16,
                Text = "This is a long text. Robin has started this. I am working on a xamarin project. Hello this is not a flutter app. Lets create a new app using some idea.",
                HeightRequest = 45,
                Margin = new Thickness(0, 0, 8, 0),
                Padding = new Thickness(12, 0, 18, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start
            };
            return label;
        }
        void StartAnimation()
        {
            Device.StartTimer(TimeSpan.FromMilliseconds(50), () =>
            {
                stack.TranslationX -= 5;
                // With Width 300, starting from 0, the 61st tick reaches -305, which is past 300,
                // so TranslationX jumps to PageWidth.
                if (-stack.TranslationX > stack.Width)
                {
                    stack.TranslationX = PageWidth;
                }

                // The timer stops once isStartTimer is false, which detaching sets.
                return isStartTimer;
            });
        }

    }

}
