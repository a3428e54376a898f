/*
 * Usage units valued 0 to 3; NotSet is 0, so the default value is NotSet.
 */
namespace Galdelin.Valroren.Pro.Core.Enums
{
    public enum UsageType
    {
        NotSet,
        Km,
        Mi,
        Hrs,
    }
}
