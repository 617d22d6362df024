// Stand-in for Android.OS of Mono.Android (the device): the build version and the main looper,
// the UI thread that runs posted work in order and is the SynchronizationContext of awaits on it.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.OS
{
    public class Bundle
    {
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23,
        R = 30,
        Tiramisu = 33
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed at API 33 here, unlike a device, which reports its running version.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    public sealed class Looper
    {
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();

        public static Looper MainLooper { get; } = new Looper();

        public Thread Thread { get; private set; }

        public bool IsCurrentThread => Thread == Thread.CurrentThread;

        /// <summary>Runs the main looper on the calling thread until Quit.</summary>
        public static void Loop()
        {
            var looper = MainLooper;
            looper.Thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(looper));
            foreach (var action in looper._queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    // Here the error is printed and the loop goes on; on Android an uncaught
                    // main-thread exception ends the app.
                    Console.Error.WriteLine($"Unhandled exception on the main looper: {ex}");
                }
            }
        }

        /// <summary>
        /// Queued work still runs before Loop returns, whereas Android's quit drops pending
        /// messages.
        /// </summary>
        public void Quit() => _queue.CompleteAdding();

        internal bool Enqueue(Action action)
        {
            if (_queue.IsAddingCompleted)
            {
                return false;
            }

            try
            {
                _queue.Add(action);
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        sealed class LooperSynchronizationContext : SynchronizationContext
        {
            readonly Looper _looper;

            public LooperSynchronizationContext(Looper looper) => _looper = looper;

            public override void Post(SendOrPostCallback d, object state) => _looper.Enqueue(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class Handler
    {
        readonly Looper _looper;

        public Handler(Looper looper) => _looper = looper;

        public bool Post(Action action) => _looper.Enqueue(action);

        public bool PostDelayed(Action action, long delayMillis)
        {
            new Timer(_ => _looper.Enqueue(action), null, delayMillis, Timeout.Infinite);
            return true;
        }
    }
}
