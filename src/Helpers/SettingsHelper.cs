/*
 * Decides whether the running version is below a required minimum and whether now falls inside a
 * maintenance window; both return false on missing input.
 */
using System;
using System.Runtime;
using Galdelin.Valroren.Pro.Core.Models;

namespace Galdelin.Valroren.Pro.Core.Helpers
{
    public static class SettingsHelper
    {
        public static bool ShouldUpdateApp(string currentVersion, string minimumVersion)
        {
            if (string.IsNullOrWhiteSpace(currentVersion) || string.IsNullOrWhiteSpace(minimumVersion))
            {
                return false;
            }
            // Parsed versions compare numerically, so 1.10 is above 1.9 and needs no update.
            if (Version.TryParse(currentVersion, out var current) && Version.TryParse(minimumVersion, out var minimum))
            {
                return current < minimum;
            }
            // If either value does not parse as a version, falls back to culture-sensitive string
            // order.
            return currentVersion.CompareTo(minimumVersion) < 0;
        }

        public static bool IsInMaintenance(MaintenanceSchedule maintenance)
        {
            return maintenance != null && maintenance.From < DateTimeOffset.UtcNow && DateTimeOffset.UtcNow < maintenance.To;
        }
    }
}
