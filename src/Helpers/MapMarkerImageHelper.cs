/*
 * Chooses map marker image names for units. Tag units always get "cellid"; other units get a
 * coloured circle for the Red, Green or Orange state and "pin" otherwise.
 */
using Galdelin.Valroren.Pro.Core.Enums;
using Galdelin.Valroren.Pro.Core.Models;

namespace Galdelin.Valroren.Pro.Core.Helpers
{
    public static class MapMarkerImageHelper
    {
        public static string GetMapMarkerImage(Unit unit)
        {
            if (unit.UnitTypeId == UnitType.Tag)
            {
                return "cellid";
            }
            if (unit.ActualState == UnitState.Red)
            {
                return "red_circle";
            }
            if (unit.ActualState == UnitState.Green)
            {
                return "green_circle";
            }
            if (unit.ActualState == UnitState.Orange)
            {
                return "orange_circle";
            }
            return "pin";
        }

        /// <summary>
        /// Snaps a heading in degrees to the nearest multiple of 45, so 30 gives 45 and 350 gives
        /// 0. Values above 337 or at most 22, including negatives, give 0.
        /// </summary>
        private static int GetDirection(int d)
        {
            if (d > 337 || d <= 22) return 0;
            if (d > 22 && d <= 67) return 45;
            if (d > 67 && d <= 112) return 90;
            if (d > 112 && d <= 157) return 135;
            if (d > 157 && d <= 202) return 180;
            if (d > 202 && d <= 247) return 225;
            if (d > 247 && d <= 292) return 270;
            if (d > 292 && d <= 337) return 315;
            return -1;
        }
    }
}
