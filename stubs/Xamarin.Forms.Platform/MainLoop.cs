// Stands in for the phone's UI thread and its message loop (Android's main Looper): one dedicated
// thread that runs queued work in order, with a SynchronizationContext on it so that `await`
// continuations started on it come back to it.
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Xamarin.Forms.Platform.Headless
{
    internal sealed class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback Callback, object State)> queue = new();
        readonly Thread thread;

        public MainLoop()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "Main thread (platform stand-in)" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

        public void Post(Action action) => queue.Add((_ => action(), null));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent)
            {
                d(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            ExceptionDispatchInfo error = null;
            queue.Add((_ =>
            {
                try { d(state); }
                catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                finally { done.Set(); }
            }, null));
            done.Wait();
            error?.Throw();
        }

        public override SynchronizationContext CreateCopy() => this;

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in queue.GetConsumingEnumerable())
            {
                try
                {
                    callback(state);
                }
                catch (Exception e)
                {
                    // On a phone an exception escaping to the UI loop ends the app; here it is
                    // printed and kept (Platform.Errors), and the loop goes on.
                    Platform.ReportError(e);
                }
            }
        }
    }
}
