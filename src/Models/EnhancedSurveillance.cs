/*
 * Holds a unit code and a nullable end time that stays null until set.
 */
using Newtonsoft.Json;
using System;

namespace Galdelin.Valroren.Pro.Core.Models
{
	public class EnhancedSurveillance : BaseModel
	{
        public string UnitCode { get; set; }

        public DateTime? EndedOn { get; set; }

        /// <summary>
        /// IsNew and NotFound are excluded from JSON and start false.
        /// </summary>
        [JsonIgnore]
        public bool IsNew { get; set; } = false;

        [JsonIgnore]
        public bool NotFound { get; set; } = false;
    }
}
