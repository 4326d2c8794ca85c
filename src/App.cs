using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace VideoPlayerDemos
{
    /// <summary>
    /// The start: the platform creates it. It shows the player page and runs what the page
    /// registered when the app goes to sleep.
    /// </summary>
    public class App : Application
    {
        private readonly List<Action> sleepActions = new List<Action>();

        public App()
        {
            MainPage = new PlayVideoResourcePage();
        }

        public void RegisterFunc(Action action)
        {
            sleepActions.Add(action);
        }

        protected override void OnSleep()
        {
            foreach (Action action in sleepActions)
            {
                action();
            }
        }
    }
}
