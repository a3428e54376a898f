/*
 * Starts a fresh app and checks which page it lands on. Without setup it shows the splash, then
 * the login page, in Prod mode. With Demo mode and a stored PIN set before the start, it shows the
 * PIN page.
 */
using Galdelin.Valroren.Pro.Core;
using Galdelin.Valroren.Pro.Core.Enums;
using Galdelin.Valroren.Pro.Core.Helpers;
using Galdelin.Valroren.Pro.Core.Pages;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Headless;
using Xunit;

namespace Galdelin.Valroren.Pro.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_ShowsTheSplashThenTheLoginPage()
        {
            var app = AppSession.Start();

            // The splash is checked at once, before any waiting, because the next assertion
            // expects it to be replaced by the login page.
            Assert.IsType<Splash>(Platform.ShownPage);
            AppSession.WaitUntil(() => app.ActivePage is LoginPage);
            Assert.Equal(AppMode.Prod, app.Mode);
        }

        [Fact]
        public void Start_WithAStoredPin_ShowsThePinPage()
        {
            var app = AppSession.Start(() =>
            {
                LocalStorageHelper.AppMode = AppMode.Demo;
                // .Wait() makes sure the PIN is stored before the start action returns.
                SecureStorage.SetAsync(SecureStorageKey.Pin.ToString(), "1234").Wait();
            });

            AppSession.WaitUntil(() => app.ActivePage is PinPage);
        }
    }
}
