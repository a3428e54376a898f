/*
 * Keys for offline data; its single member, Units, has value 0.
 */
namespace Galdelin.Valroren.Pro.Core.Enums
{
    public enum OfflineKey
    {
        Units,
    }
}
