/*
 * Unit states with implicit values: Red is 0, Green 1, Orange 2.
 */
namespace Galdelin.Valroren.Pro.Core.Enums
{
    public enum UnitState
    {
        Red,
        Green,
        Orange,
    }
}
