/*
 * Keys for secure-storage entries; Pin, PinAttemptsRemaining and AuthToken take values 0 to 2.
 */
namespace Galdelin.Valroren.Pro.Core.Enums
{
    public enum SecureStorageKey
    {
        Pin,
        PinAttemptsRemaining,
        AuthToken,
    }
}
