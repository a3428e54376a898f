/*
 * Preference names with implicit values: UserId is 0 and ObjectFilter is 1.
 */
namespace Galdelin.Valroren.Pro.Core.Enums
{
    public enum Preference
    {
        UserId,
        ObjectFilter,
    }
}
