// Stand-in for the Plugin.Fingerprint package (2.1 API), Plugin.Fingerprint.Abstractions: the
// interface behind CrossFingerprint.Current and the types PinPage builds and reads
// (AuthenticationRequestConfiguration with its HelpTexts, FingerprintAuthenticationResult,
// AuthenticationType).
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.Fingerprint.Abstractions
{
    public interface IFingerprint
    {
        Task<AuthenticationType> GetAuthenticationTypeAsync();

        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default);
    }

    public enum AuthenticationType
    {
        None,
        Fingerprint,
        Face,
    }

    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason)
        {
            Title = title;
            Reason = reason;
        }

        public string Title { get; }

        public string Reason { get; }

        public string CancelTitle { get; set; }

        public string FallbackTitle { get; set; }

        public bool AllowAlternativeAuthentication { get; set; }

        public bool ConfirmationRequired { get; set; }

        public AuthenticationHelpTexts HelpTexts { get; } = new AuthenticationHelpTexts();
    }

    public class AuthenticationHelpTexts
    {
        public string MovedTooFast { get; set; }
    }

    /// <summary>
    /// This stub keeps only a settable Authenticated. Plugin.Fingerprint's result also carries a
    /// Status and an ErrorMessage.
    /// </summary>
    public class FingerprintAuthenticationResult
    {
        public bool Authenticated { get; set; }
    }
}
