// Stand-in for the Plugin.Fingerprint package (2.1 API): PinPage asks
// CrossFingerprint.Current.GetAuthenticationTypeAsync() whether to offer biometric unlock, then
// calls AuthenticateAsync(config, token). There is no sensor here: the answers are the ones the
// head or a test sets on FingerprintStandIn (default: no biometrics, not authenticated).
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        public static IFingerprint Current { get; set; } = new FingerprintStandIn();
    }

    /// <summary>
    /// The device's biometric sensor, as the head or a test sets it.
    /// </summary>
    public class FingerprintStandIn : IFingerprint
    {
        private static readonly object Gate = new object();
        private static readonly List<AuthenticationRequestConfiguration> requests = new List<AuthenticationRequestConfiguration>();

        /// <summary>
        /// What GetAuthenticationTypeAsync answers. None (the default) means the device has no
        /// usable biometrics, so every authentication fails.
        /// </summary>
        public static AuthenticationType Type { get; set; } = AuthenticationType.None;

        /// <summary>
        /// Whether the user's finger or face is accepted on each AuthenticateAsync while Type is
        /// not None. Default false.
        /// </summary>
        public static bool Accepts { get; set; }

        /// <summary>
        /// A copy of every configuration passed to AuthenticateAsync, oldest first.
        /// </summary>
        public static IReadOnlyList<AuthenticationRequestConfiguration> Requests
        {
            get
            {
                lock (Gate)
                {
                    return requests.ToArray();
                }
            }
        }

        public Task<AuthenticationType> GetAuthenticationTypeAsync()
        {
            return Task.FromResult(Type);
        }

        public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default)
        {
            lock (Gate)
            {
                requests.Add(authRequestConfig);
            }
            var authenticated = Type != AuthenticationType.None && Accepts && !cancellationToken.IsCancellationRequested;
            return Task.FromResult(new FingerprintAuthenticationResult { Authenticated = authenticated });
        }
    }
}
