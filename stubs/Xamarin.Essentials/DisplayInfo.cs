// Stand-in for Xamarin.Essentials.DisplayInfo: the size of the phone's screen in pixels and its
// density (pixels per layout unit).
namespace Xamarin.Essentials
{
    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }

        public double Height { get; }

        public double Density { get; }

        public override string ToString() => $"{nameof(Width)}: {Width}, {nameof(Height)}: {Height}, {nameof(Density)}: {Density}";
    }
}
