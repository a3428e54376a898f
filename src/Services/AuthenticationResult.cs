namespace Galdelin.Valroren.Pro.Core.Services
{
    /// <summary>
    /// Outcome of a login attempt; callers only compare and switch on the names.
    /// </summary>
    public enum AuthenticationResult
    {
        Success,
        SuccessWithoutEmailAddress,
        Failed,
        UserCancel,
        Exception,
    }
}
