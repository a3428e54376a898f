// Stands in for the phone platform's ISystemResourcesProvider (the Android ResourcesProvider):
// the system styles behind Device.Styles (TitleStyle, BodyStyle, ...) as plain Label styles.
// Application's constructor asks DependencyService for it.
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Headless
{
    internal sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary
        {
            [Device.Styles.TitleStyleKey] = LabelStyle(22),
            [Device.Styles.SubtitleStyleKey] = LabelStyle(18),
            [Device.Styles.BodyStyleKey] = LabelStyle(16),
            [Device.Styles.CaptionStyleKey] = LabelStyle(12),
            [Device.Styles.ListItemTextStyleKey] = LabelStyle(16),
            [Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14),
        };

        static Style LabelStyle(double fontSize) => new Style(typeof(Label))
        {
            Setters = { new Setter { Property = Label.FontSizeProperty, Value = fontSize } },
        };
    }
}
