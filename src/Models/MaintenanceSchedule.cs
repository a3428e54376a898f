/*
 * A maintenance notice for an app: a From–To window as offsets, its text and a language string.
 */
using System;

namespace Galdelin.Valroren.Pro.Core.Models
{
    public class MaintenanceSchedule : BaseModel
    {
        public string AppName { get; set; }

        public DateTimeOffset From { get; set; }

        public DateTimeOffset To { get; set; }

        public string MaintenanceText { get; set; }

        public string Language { get; set; }
    }
}
