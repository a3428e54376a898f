// Stands in for the phone platform's Device.Info: a portrait phone screen of 1080x1920 pixels at
// a scaling factor of 2.625 (411x731 device-independent units).
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Headless
{
    internal sealed class PhoneDeviceInfo : DeviceInfo
    {
        public PhoneDeviceInfo() => CurrentOrientation = DeviceOrientation.Portrait;

        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 1920 / ScalingFactor);

        public override double ScalingFactor => 2.625;
    }
}
