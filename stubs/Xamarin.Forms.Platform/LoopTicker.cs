// Stands in for the phone's frame clock behind Xamarin.Forms animations (Android's Choreographer
// ticker): while an animation runs, it ticks every 16 ms on the main loop, so FadeTo, TranslateTo
// and other animations advance with real time and complete.
using System.Threading;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Headless
{
    internal sealed class LoopTicker : Ticker
    {
        readonly MainLoop loop;
        readonly object gate = new();
        Timer timer;
        int pending;

        public LoopTicker(MainLoop loop) => this.loop = loop;

        protected override void EnableTimer()
        {
            lock (gate)
                timer ??= new Timer(_ => Tick(), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            lock (gate)
            {
                timer?.Dispose();
                timer = null;
            }
        }

        void Tick()
        {
            // At most one frame waits in the queue; a busy loop drops frames, as a phone does.
            if (Interlocked.Exchange(ref pending, 1) == 1)
                return;
            loop.Post(() =>
            {
                pending = 0;
                SendSignals();
            });
        }
    }
}
