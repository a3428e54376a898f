namespace Galdelin.Valroren.Pro.Core.Test
{
    /// <summary>
    /// Selects the test group to run; Automated only adds the check count to the title.
    /// </summary>
    public enum TestType
    {
        All,
        Login,
        Map,
        AwayMode,
        Routes,
        Immobilizer,
        Messages,
        Geofence,
        UpdateApp,
        Maintenance,
        Pin,
        Repro,
        Automated,
    }
}
