using System;
using System.IO;
using Galdelin.Valroren.Pro.Core;
using Galdelin.Valroren.Pro.Host;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Headless;
using Xunit;

// The platform, the stand-ins and App hold static state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Galdelin.Valroren.Pro.Tests
{
    /// <summary>
    /// Starts the app as the head joins it, on a clean phone: the servers stand-in (once, on the
    /// small workbook in TestData), the device stand-ins reset, then a new App.
    /// </summary>
    public static class AppSession
    {
        public static App Start(Action onCleanPhone = null)
        {
            Head.StartServers(Path.Combine(AppContext.BaseDirectory, "TestData")).GetAwaiter().GetResult();
            EssentialsStandIn.Reset();
            Platform.Reset();
            Platform.Output = null;
            onCleanPhone?.Invoke();
            return Head.StartApp();
        }

        public static void WaitUntil(Func<bool> condition, int seconds = 10)
        {
            Assert.True(Platform.WaitUntil(condition, TimeSpan.FromSeconds(seconds)), "timed out");
        }
    }
}
