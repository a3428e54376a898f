// Stands in for the phone platform's entry points (Forms.Init and LoadApplication, which the
// Android head's activity calls) and gives the head and the tests a small handle on the stand-in:
// start an app, run code on the main thread, wait for a condition, and see and answer dialogs.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Headless
{
    public static class Platform
    {
        static readonly object gate = new();
        static readonly List<Exception> errors = new();
        static MainLoop loop;
        static Screen screen;

        /// <summary>Sets up the platform once (later calls do nothing): the main thread, Device.PlatformServices,
        /// Device.Info (a phone), ISystemResourcesProvider and the Properties store in DependencyService, and the dialogs.</summary>
        public static void Init()
        {
            lock (gate)
            {
                if (loop != null)
                    return;
                var mainLoop = new MainLoop();
                Device.PlatformServices = new PlatformServices(mainLoop);
                Device.Info = new PhoneDeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                Device.SetFlowDirection(FlowDirection.LeftToRight);
                Device.SetFlags(Array.Empty<string>());
                DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
                DependencyService.Register<IDeserializer, PropertyStore>();
                Dialogs.Subscribe(mainLoop);
                loop = mainLoop;
            }
        }

        /// <summary>
        /// On the main thread: creates the app, puts it on screen and sends it Start (OnStart), then its
        /// MainPage gets Appearing. Returns once that page has appeared. A previous app's page is taken
        /// off screen (Disappearing) first.
        /// </summary>
        public static T Start<T>(Func<T> createApp) where T : Application
        {
            Init();
            T app = null;
            Task appeared = null;
            loop.Send(_ =>
            {
                screen?.Detach();
                screen = null;
                app = createApp();
                screen = new Screen(app, loop);
                app.SendStart();
                appeared = screen.Show();
            }, null);
            if (!loop.IsCurrent)
                appeared.GetAwaiter().GetResult();
            return app;
        }

        /// <summary>The page on screen: the top modal page, or else MainPage; null before Start.</summary>
        public static Page ShownPage => screen?.Shown;

        /// <summary>True on the main thread.</summary>
        public static bool IsMainThread => loop?.IsCurrent == true;

        /// <summary>Runs the code on the main thread (queued behind what is there) and completes with it.</summary>
        public static Task InvokeAsync(Action action) => Run(() => { action(); return Task.FromResult(true); });

        public static Task<T> InvokeAsync<T>(Func<T> func) => Run(() => Task.FromResult(func()));

        public static Task InvokeAsync(Func<Task> func) => Run(async () => { await func(); return true; });

        public static Task<T> InvokeAsync<T>(Func<Task<T>> func) => Run(func);

        static Task<T> Run<T>(Func<Task<T>> func)
        {
            Init();
            var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            loop.Post(async () =>
            {
                try { result.SetResult(await func()); }
                catch (Exception e) { result.SetException(e); }
            });
            return result.Task;
        }

        /// <summary>Checks the condition on the main thread every 20 ms until it holds (true) or the
        /// time is up (false). Not on the main thread itself: use WaitUntilAsync there.</summary>
        public static bool WaitUntil(Func<bool> condition, TimeSpan timeout)
        {
            if (IsMainThread)
                throw new InvalidOperationException("WaitUntil would block the main thread; use WaitUntilAsync.");
            return WaitUntilAsync(condition, timeout).GetAwaiter().GetResult();
        }

        public static async Task<bool> WaitUntilAsync(Func<bool> condition, TimeSpan timeout)
        {
            var clock = Stopwatch.StartNew();
            while (true)
            {
                if (await InvokeAsync(condition).ConfigureAwait(false))
                    return true;
                if (clock.Elapsed >= timeout)
                    return false;
                await Task.Delay(20).ConfigureAwait(false);
            }
        }

        /// <summary>Picks the button for each dialog (see ShownAlert): return its text, or null for the
        /// default (accept, the first action-sheet button, the prompt's initial text). Runs on the main thread.</summary>
        public static Func<ShownAlert, string> AnswerAlert { get; set; }

        /// <summary>The dialogs shown so far, oldest first.</summary>
        public static IReadOnlyList<ShownAlert> Alerts => Dialogs.Shown;

        /// <summary>Exceptions that reached the main loop (on a phone they would end the app).</summary>
        public static IReadOnlyList<Exception> Errors
        {
            get { lock (errors) return errors.ToList(); }
        }

        /// <summary>Where pages and dialogs are printed; Console.Out by default, null for silence.</summary>
        public static TextWriter Output { get; set; } = Console.Out;

        /// <summary>Raised when the app calls Application.Quit().</summary>
        public static event EventHandler QuitRequested;

        /// <summary>Forgets the recorded alerts and errors and the AnswerAlert choice.</summary>
        public static void Reset()
        {
            Dialogs.Clear();
            lock (errors) errors.Clear();
            AnswerAlert = null;
        }

        /// <summary>A clean phone: forgets the Application.Properties the apps saved.</summary>
        public static void ClearStoredProperties() => PropertyStore.Clear();

        internal static void Print(string line)
        {
            var output = Output;
            if (output == null)
                return;
            lock (gate) output.WriteLine(line);
        }

        internal static void ReportError(Exception e)
        {
            lock (errors) errors.Add(e);
            Console.Error.WriteLine($"[platform] unhandled exception on the main thread: {e}");
        }

        internal static void RequestQuit()
        {
            Print("[platform] the app asked to quit");
            QuitRequested?.Invoke(null, EventArgs.Empty);
        }
    }
}
