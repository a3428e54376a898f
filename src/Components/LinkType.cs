namespace Galdelin.Valroren.Pro.Core.Components
{
    /// <summary>
    /// Decides how a contact link is opened: Email gets a mailto: prefix, Phone opens the dialer.
    /// </summary>
    public enum LinkType
    {
        Phone,
        Email,
        Website,
    }
}
