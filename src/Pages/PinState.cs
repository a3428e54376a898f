/*
 * Stages of PIN entry: authenticating with a PIN, setting one, or confirming one.
 */
namespace Galdelin.Valroren.Pro.Core.Pages
{
    public enum PinState
    {
        IsAuthenticatingWithPin = 0,
        IsSettingPin = 1,
        IsConfirmingPin = 2
    }
}
