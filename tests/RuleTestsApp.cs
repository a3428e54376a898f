using Galdelin.Valroren.Pro.Core;
using Galdelin.Valroren.Pro.Core.Enums;
using Galdelin.Valroren.Pro.Core.Helpers;
using Galdelin.Valroren.Pro.Core.Pages;
using Xunit;

namespace Galdelin.Valroren.Pro.Tests
{
    /// <summary>
    /// The rule tests share one clean app in Demo mode, started once as the head joins it and left
    /// on its login page: its logger, its settings pointing at the servers stand-in and its
    /// DemoClient over the small workbook.
    /// </summary>
    public class RuleTestsApp
    {
        public const string Name = "Rule tests";

        public App App { get; }

        public RuleTestsApp()
        {
            App = AppSession.Start(() => LocalStorageHelper.AppMode = AppMode.Demo);
            AppSession.WaitUntil(() => App.ActivePage is LoginPage);
        }
    }

    [CollectionDefinition(RuleTestsApp.Name)]
    public class RuleTestsCollection : ICollectionFixture<RuleTestsApp>
    {
    }
}
