/*
 * Ride purposes with explicit values, where Unassigned is -1, below the zero-based types.
 */
namespace Galdelin.Valroren.Pro.Core.Models
{
    public enum RideType
    {
        Unassigned = -1,
        Business = 0,
        Private = 1,
        Commute = 2
    }
}
