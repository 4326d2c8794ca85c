// Part of the host stand-in (see Program.cs): the device's UI thread. Every posted action, timer
// tick and await continuation of the app runs here, one at a time.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace PlayerHost
{
    public class MainThread : SynchronizationContext
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private Thread thread;

        public bool IsCurrent => Thread.CurrentThread == thread;

        public override void Post(SendOrPostCallback callback, object state)
        {
            try
            {
                queue.Add(() => callback(state));
            }
            catch (InvalidOperationException)
            {
                // Stopped: nothing runs any more.
            }
        }

        public T Invoke<T>(Func<T> func)
        {
            if (IsCurrent)
            {
                return func();
            }
            var done = new TaskCompletionSource<T>();
            Post(_ =>
            {
                try
                {
                    done.SetResult(func());
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            }, null);
            return done.Task.GetAwaiter().GetResult();
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Task.Delay(interval).ContinueWith(_ => Post(state =>
            {
                if (callback())
                {
                    StartTimer(interval, callback);
                }
            }, null));
        }

        /// <summary>
        /// Runs the queue on the calling thread until Stop.
        /// </summary>
        public void Run()
        {
            thread = Thread.CurrentThread;
            SetSynchronizationContext(this);
            foreach (Action action in queue.GetConsumingEnumerable())
            {
                action();
            }
        }

        public void Stop()
        {
            queue.CompleteAdding();
        }
    }
}
