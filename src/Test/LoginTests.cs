/*
 * Waits for the login page, switches the app to demo mode and executes the login command, then
 * pauses for the given delay before returning.
 */
using Galdelin.Valroren.Pro.Core.Clients;
using Galdelin.Valroren.Pro.Core.Enums;
using Galdelin.Valroren.Pro.Core.Pages;
using Galdelin.Valroren.Pro.Core.ViewModels;
using Galdelin.Valroren.Pro.Core.Views;
using Xamarin.Essentials;
using System;
using System.Threading.Tasks;

namespace Galdelin.Valroren.Pro.Core.Test
{
    public class LoginTests : BaseTest
    {
        public LoginTests(string testName, TestType testType) : base(testName, testType)
        {
        }

        public async Task Run(int delay)
        {
            await WaitForPage<LoginPage>();

            var loginvm = (LoginViewModel)ActivePage.BindingContext;

            // The mode is set before the command executes, so the login runs in AppMode.Demo.
            App.Instance.Mode = AppMode.Demo;
            loginvm.LoginCommand.Execute(null);

            await Task.Delay(delay);
        }
    }
}
