/*
 * Vehicle record holding mileage and yearly private kilometers, which two JsonIgnore properties
 * turn into text.
 */
using Newtonsoft.Json;

namespace Galdelin.Valroren.Pro.Core.Models
{
	public class Vehicle : BaseModel
    {
        public string UnitCode { get; set; }

        public string Name { get; set; }

        public string LastLocation { get; set; }

        public double CurrentMilage { get; set; }

        public double YearlyDrivenPrivateKilometers { get; set; }

        /// <summary>
        /// Appends a fixed, unlocalized " km" suffix, e.g. 1520 gives "1520 km"; decimals follow
        /// the current culture's format.
        /// </summary>
        [JsonIgnore]
        public string CurrentMilageText { get => $"{CurrentMilage} km"; }

        [JsonIgnore]
        public string YearlyDrivenPrivateKilometersText { get => $"{YearlyDrivenPrivateKilometers} km"; }
    }
}
