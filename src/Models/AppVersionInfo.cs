/*
 * Carries the minimum required version as a plain, unparsed string.
 */
namespace Galdelin.Valroren.Pro.Core.Models
{
    public class AppVersionInfo
    {
        public string MinimumRequiredVersion { get; set; }
    }
}
