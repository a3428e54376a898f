namespace Galdelin.Valroren.Pro.Core.Helpers
{
    /// <summary>
    /// One glyph of an icon font, found by name through FontIconHelper.
    /// </summary>
    public class FontIcon
    {
        public FontIcon(string iconName, string iconString, IconFont iconFont)
        {
            IconName = iconName;
            IconString = iconString;
            IconFont = iconFont;
        }

        public string IconName { get; }
        public string IconString { get; }
        public IconFont IconFont { get; }
    }
}
