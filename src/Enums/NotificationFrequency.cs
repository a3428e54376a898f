namespace Galdelin.Valroren.Pro.Core.Enums
{
    /// <summary>
    /// Sent as an int in EventNotification.MaxFrequency.
    /// </summary>
    public enum NotificationFrequency
    {
        Never,
    }
}
