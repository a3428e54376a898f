/*
 * Checks two SettingsHelper rules: whether the current version asks for an app update, and whether
 * a maintenance schedule covers the present moment.
 */
using System;
using Galdelin.Valroren.Pro.Core.Helpers;
using Galdelin.Valroren.Pro.Core.Models;
using Xunit;

namespace Galdelin.Valroren.Pro.Tests
{
    public class SettingsHelperTests
    {
        [Theory]
        [InlineData("1.9", "1.10", true)]
        [InlineData("1.10", "1.9", false)]
        [InlineData("1.0", "1.0", false)]
        [InlineData("1.0", "", false)]
        [InlineData("1.0-beta", "1.0-rc", true)]
        public void ShouldUpdateApp_ComparesVersionsNumericallyWhenTheyParse(string current, string minimum, bool expected)
        {
            // The cases expect 1.9 to sort below 1.10, so version parts compare as numbers and not
            // as text; an equal or empty minimum asks for no update, and the pre-release pair
            // still expects true.
            Assert.Equal(expected, SettingsHelper.ShouldUpdateApp(current, minimum));
        }

        [Fact]
        public void IsInMaintenance_OnlyInsideTheWindow()
        {
            // The window runs from one minute before now to one minute after, so now lies inside
            // it; the second window lies wholly ahead, and a null schedule counts as no
            // maintenance.
            var now = DateTimeOffset.UtcNow;
            Assert.True(SettingsHelper.IsInMaintenance(new MaintenanceSchedule { From = now.AddMinutes(-1), To = now.AddMinutes(1) }));
            Assert.False(SettingsHelper.IsInMaintenance(new MaintenanceSchedule { From = now.AddMinutes(1), To = now.AddMinutes(2) }));
            Assert.False(SettingsHelper.IsInMaintenance(null));
        }
    }
}
