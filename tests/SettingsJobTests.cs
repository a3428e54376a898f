/*
 * Drives the Settings tab of a Demo login from end to end: the language switch, the phone, e-mail
 * and website actions, the terms page and logout. It then checks what is left both on screen and
 * in storage. Each step runs its command on the main thread through Ui and then polls with
 * AppSession.WaitUntil, because the effects arrive asynchronously.
 */
using System.Linq;
using Galdelin.Valroren.Pro.Core;
using Galdelin.Valroren.Pro.Core.Enums;
using Galdelin.Valroren.Pro.Core.Helpers;
using Galdelin.Valroren.Pro.Core.Pages;
using Galdelin.Valroren.Pro.Core.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Galdelin.Valroren.Pro.Tests
{
    /// <summary>
    /// Job 13: the Settings tab in Demo mode.
    /// </summary>
    public class SettingsJobTests
    {
        [Fact]
        public void Settings_LanguageContactLinksTermsAndLogout()
        {
            var app = Ui.LoginDemo();
            JobSteps.WaitForUnits(app);
            // Units must be stored before the tab is used, so that the empty unit list checked
            // after logout can only come from the logout.
            AppSession.WaitUntil(() => LocalStorageHelper.Units.Count > 0);
            var settings = JobSteps.OpenTab<SettingsView>(app).ViewModel;
            var home = Ui.Get(() => app.TabsPage.GetView<HomeView>());
            // The label is captured once from the home view so that the same element can be
            // watched changing its text after the language switch; Single throws unless exactly
            // one label has that text.
            var awayModeLabel = Ui.Get(() => Descendants(home).OfType<Label>().Single(l => l.Text == "Carsharing mode"));

            Ui.Execute(settings.UpdateLanguageCommand, "en");
            Assert.True(settings.IsEnglishSelected);
            AppSession.WaitUntil(() => awayModeLabel.Text == "Carsharing mode is also activated.");

            Ui.Execute(settings.PhoneCommand);
            Ui.Execute(settings.EmailCommand);
            Ui.Execute(settings.WebsiteCommand);
            // Only two launched URIs are expected, the mailto and http ones, because the phone
            // action goes to PhoneDialer and not to the Launcher.
            AppSession.WaitUntil(() => Launcher.Opened.Count(l => l.StartsWith("mailto:") || l.StartsWith("http")) == 2);
            Assert.Equal(new[] { "+31000000000" }, PhoneDialer.Dialed);
            Assert.Contains("mailto:info@galdelin.example", Launcher.Opened);

            Ui.Execute(settings.ShowTermsAndConditionsCommand);
            AppSession.WaitUntil(() => app.ActivePage is TermsAndConditionsPage);
            Ui.Execute(((TermsAndConditionsPage)Ui.Get(() => app.ActivePage)).ViewModel.ClosePageCommand);
            // Closing the terms page must lead back to the tab page and not to login.
            AppSession.WaitUntil(() => app.ActivePage is CustomTabPage);

            Ui.Execute(settings.LogoutCommand);
            JobSteps.WaitForAlert("Logout");
            // Logout is allowed up to 15 seconds after its alert. Afterwards the mode stays Demo
            // in both the app and storage, while the units, the logged-in flag and the terms
            // acceptance are all expected to be cleared.
            AppSession.WaitUntil(() => app.ActivePage is LoginPage, 15);
            Assert.Empty(LocalStorageHelper.Units);
            Assert.False(App.IsLoggedIn);
            Assert.Equal(AppMode.Demo, app.Mode);
            Assert.Equal(AppMode.Demo, LocalStorageHelper.AppMode);
            Assert.False(LocalStorageHelper.HasAcceptedTandC);
        }

        /// <summary>
        /// Walks the logical tree depth-first and yields each element before its children, so LINQ
        /// can search every element under the home view.
        /// </summary>
        static System.Collections.Generic.IEnumerable<Element> Descendants(Element element)
        {
            yield return element;
            foreach (var child in element.LogicalChildren)
            {
                foreach (var item in Descendants(child))
                {
                    yield return item;
                }
            }
        }
    }
}
