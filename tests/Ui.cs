using System;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Galdelin.Valroren.Pro.Core;
using Galdelin.Valroren.Pro.Core.Controls;
using Galdelin.Valroren.Pro.Core.Enums;
using Galdelin.Valroren.Pro.Core.Pages;
using Galdelin.Valroren.Pro.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Headless;

namespace Galdelin.Valroren.Pro.Tests
{
    /// <summary>
    /// What a user does on screen, done on the main thread: tap a view, run a bound command, set a
    /// bound value.
    /// </summary>
    public static class Ui
    {
        public static void Run(Action action) => Platform.InvokeAsync(action).GetAwaiter().GetResult();

        /// <summary>
        /// Reads on the main thread. A read that meets a collection while the app changes it off
        /// the main thread (see AppSession.Holds) is read again; one that keeps failing throws.
        /// </summary>
        public static T Get<T>(Func<T> read)
        {
            for (int attempt = 1; ; attempt++)
            {
                try { return Platform.InvokeAsync(read).GetAwaiter().GetResult(); }
                catch (InvalidOperationException) when (attempt < 5) { Thread.Sleep(20); }
            }
        }

        public static void Tap(View view, int times = 1) => Run(() =>
        {
            for (int i = 0; i < times; i++)
            {
                foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                {
                    tap.SendTapped(view);
                }
            }
        });

        public static void Execute(ICommand command, object parameter = null) => Run(() => command.Execute(parameter));

        /// <summary>
        /// Starts a clean app and logs in as a user does in Demo mode: 8 taps on the version label,
        /// the Demo tab, Login, then accepting the terms, until the tabs show.
        /// </summary>
        public static App LoginDemo()
        {
            var app = AppSession.Start();
            AppSession.WaitUntil(() => app.ActivePage is LoginPage);
            var page = (LoginPage)app.ActivePage;
            Tap(page.FindByName<Label>("AppVersionLabel"), 8);
            AppSession.WaitUntil(() => page.ViewModel.IsAppModeVisible);
            Run(() => page.FindByName<TabsControl>("TabsControl1").SelectedTabIndex = (int)AppMode.Demo);
            AppSession.WaitUntil(() => app.Mode == AppMode.Demo);
            Execute(page.ViewModel.LoginCommand);
            AppSession.WaitUntil(() => app.ActivePage is TermsAndConditionsPage);
            var terms = ((TermsAndConditionsPage)app.ActivePage).ViewModel;
            AppSession.WaitUntil(() => terms.CanAccept);
            Execute(terms.AcceptCommand);
            AppSession.WaitUntil(() => app.ActivePage is CustomTabPage);
            return app;
        }
    }
}
