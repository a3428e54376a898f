/*
 * Equipment record with three hour counters; the JsonIgnore properties derive display text and
 * presence flags from those counters on every read, so they never go stale.
 */
using Galdelin.Valroren.Pro.Core.Localization;
using Newtonsoft.Json;

namespace Galdelin.Valroren.Pro.Core.Models
{
    public class Equipment : BaseModel
    {
        public string UnitCode { get; set; }

        public string Name { get; set; }

        public string LastLocation { get; set; }

        public double CurrentOperatingTime { get; set; }

        public double CurrentIgnitionTime { get; set; }

        public double CurrentPtoOperatingTime { get; set; }

        /// <summary>
        /// Appends the localized AppResources.Hrs unit after the raw number, e.g. 12.5 gives "12.5
        /// " followed by that unit; the number uses the current culture's format.
        /// </summary>
        [JsonIgnore]
        public string CurrentOperatingTimeText { get => $"{CurrentOperatingTime} {AppResources.Hrs}"; }

        /// <summary>
        /// Only values above -1 count as present: -1 or lower yields false, while 0 yields true.
        /// </summary>
        [JsonIgnore]
        public bool HasCurrentOperatingTime { get => CurrentOperatingTime > -1; }

        [JsonIgnore]
        public string CurrentIgnitionTimeText { get => $"{CurrentIgnitionTime} {AppResources.Hrs}"; }

        [JsonIgnore]
        public bool HasCurrentIgnitionTime { get => CurrentIgnitionTime > -1; }


        [JsonIgnore]
        public string CurrentPtoOperatingTimeText { get => $"{CurrentPtoOperatingTime} {AppResources.Hrs}"; }

        [JsonIgnore]
        public bool HasCurrentPtoOperatingTime { get => CurrentPtoOperatingTime > -1; }
    }
}
