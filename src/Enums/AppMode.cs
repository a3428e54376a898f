/*
 * Names the app's run modes, valued 0 to 4 in declared order.
 */
namespace Galdelin.Valroren.Pro.Core.Enums
{
    public enum AppMode
    {
        Prod,
        Pre,
        Test,
        Dev,
        Demo,
    }
}
