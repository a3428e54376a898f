/*
 * Icon font choices numbered from 0 to 3, with Any as the default value.
 */
namespace Galdelin.Valroren.Pro.Core.Helpers
{
    public enum IconFont
    {
        Any,
        FontAwesome47,
        FontAwesome5FreeRegular400,
        FontAwesome5FreeSolid900
    }
}
