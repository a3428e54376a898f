// Stand-in for Xamarin.Essentials.DeviceDisplay: the phone's main screen, a fixed 1080 x 2340
// pixel display at density 2.75 (about 393 layout units wide) unless the head sets another.
namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        private static readonly DisplayInfo defaultDisplayInfo = new DisplayInfo(1080, 2340, 2.75);
        private static readonly object gate = new object();
        private static DisplayInfo mainDisplayInfo = defaultDisplayInfo;

        public static DisplayInfo MainDisplayInfo
        {
            get
            {
                lock (gate)
                {
                    return mainDisplayInfo;
                }
            }
        }

        /// <summary>
        /// Hook for the head and tests: the screen reported from now on.
        /// </summary>
        public static void SetMainDisplayInfo(DisplayInfo displayInfo)
        {
            lock (gate)
            {
                mainDisplayInfo = displayInfo;
            }
        }

        /// <summary>
        /// Test hook: back to the default screen.
        /// </summary>
        internal static void Reset()
        {
            SetMainDisplayInfo(defaultDisplayInfo);
        }
    }
}
