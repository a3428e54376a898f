/*
 * Holds an app name, OS string and version on top of BaseModel.
 */
using System;

namespace Galdelin.Valroren.Pro.Core.Models
{
    public class AppInfo : BaseModel
    {
        public string AppName { get; set; }

        public string Os { get; set; }

        public string Version { get; set; }
    }
}
