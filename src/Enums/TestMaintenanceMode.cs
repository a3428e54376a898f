/*
 * Selects a maintenance test behaviour; Off is 0, so it is the default value.
 */
namespace Galdelin.Valroren.Pro.Core.Enums
{
    public enum TestMaintenanceMode
    {
        Off,
        ReturnActiveMaintenance,
        ReturnInActiveMaintenance,
        ReturnNull,
        ReturnEmtpyMaintenance,
    }
}
