/*
 * Keys for preference settings, numbered 0 to 11 in declared order; TestHasAcceptedTAndC and
 * TestHasEmailAddress pair by name with HasAcceptedTAndC and HasEmailAddress.
 */
namespace Galdelin.Valroren.Pro.Core.Enums
{
    public enum PreferenceKey
    {
        Language,
        HasAcceptedTAndC,
        HasPin,
        MapType,
        AppMode,
        LastMapPositionLat,
        LastMapPositionLon,
        LastMapRadiusMeters,
        InFilterUnits,
        TestHasAcceptedTAndC,
        HasEmailAddress,
        TestHasEmailAddress,
    }
}
