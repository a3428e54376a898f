// Stand-in for the Xamarin.Forms.Maps package: the MapType and PinType enums. MapType is persisted as
// an int (LocalStorageHelper.MapType), so its numbers are kept: Street=0, Satellite=1, Hybrid=2. The app
// uses MapType.Street/Hybrid (CustomMap) and PinType.Place (HomeViewModel, RouteDetailsPage).
namespace Xamarin.Forms.Maps
{
    public enum MapType
    {
        Street = 0,
        Satellite = 1,
        Hybrid = 2
    }

    public enum PinType
    {
        Generic,
        Place,
        SavedPin,
        SearchResult
    }
}
