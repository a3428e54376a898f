/*
 * Signs the user in with the OAuth authorization-code flow and PKCE, keeps the tokens in local
 * storage, and refreshes them when they near expiry. Authenticate runs the browser login when no
 * usable stored token exists, exchanges the returned code through RetrieveAccessToken, and saves
 * the result. TryAuthenticate and the Unauthorized handler instead reuse or refresh stored tokens
 * through CheckAndRefreshTokens. Every successful path copies the access token into
 * RequestHelper.AccessToken and the JWT name claim into App.UserName. The codeVerifier field
 * carries the PKCE secret from Authenticate to RetrieveAccessToken, so the code exchange must
 * follow the challenge built in the same Authenticate call.
 */
using Galdelin.Valroren.Pro.Core.Enums;
using Galdelin.Valroren.Pro.Core.Helpers;
using Galdelin.Valroren.Pro.Core.Localization;
using Galdelin.Valroren.Pro.Core.Models;
using Newtonsoft.Json;
using PCLCrypto;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Galdelin.Valroren.Pro.Core.Services
{
    public class AuthenticationService
    {
        /// <summary>
        /// _authUrl ends in "?" so that Authenticate can append its query directly. _tokenUrl
        /// serves both the code exchange and the refresh.
        /// </summary>
        private readonly string _authUrl, _tokenUrl, _clientId;
        /// <summary>
        /// The PKCE verifier is created in Authenticate and read by RetrieveAccessToken. It stays
        /// empty until the first interactive login.
        /// </summary>
        private string codeVerifier = string.Empty;
        /// <summary>
        /// Once unauthorizedAttempts reaches this value of 2, the next Unauthorized event resets
        /// the counter and may show the logout alert.
        /// </summary>
        private const int MaxUnauthorizedAttempts = 2;
        private int unauthorizedAttempts = 0;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first alert is never throttled. After that, an alert
        /// is shown at most once every three minutes.
        /// </summary>
        private DateTime unauthorizedAlertShownAt = new DateTime();

        public AuthenticationService(string authBaseUrl, string clientId)
        {
            // The handler is attached in the constructor and stays subscribed to the remote
            // client's Unauthorized event.
            App.DataService.Remote.Unauthorized += Unauthorized;
            this._authUrl = authBaseUrl + "/Account/Login?";
            this._tokenUrl = authBaseUrl + "/connect/token";
            this._clientId = clientId;
        }

        /// <summary>
        /// Handles a 401 from the remote data service. The first two events each try a token
        /// refresh and raise the counter. The third event resets the counter to 0 and, if no alert
        /// was shown in the last three minutes, asks the user and skips the refresh. When the alert
        /// is throttled, the code falls through to a refresh and the counter ends at 1.
        /// </summary>
        private async void Unauthorized(object sender, EventArgs e)
        {
            if (unauthorizedAttempts >= MaxUnauthorizedAttempts)
            {
                unauthorizedAttempts = 0;
                if(unauthorizedAlertShownAt.AddMinutes(3) < DateTime.UtcNow)
                {
                    unauthorizedAlertShownAt = DateTime.UtcNow;
                    App.Logger.Log(LogType.Warning, $"AuthenticationService/RequestHelper_Unauthorized", "Display Authorization alert");

                    // Only a confirmed alert logs out. A dismissed alert leaves the session in
                    // place with the counter at 0.
                    if (await App.DisplayAlert("AuthenticationService", AppResources.Authentication, AppResources.AuthenticationFailure, AppResources.Logout))
                    {
                        await App.Instance.Logout(false);
                    }
                    return;
                }
            }

            if (!await CheckAndRefreshTokens())
            {
                App.Logger.Log(LogType.Warning, $"AuthenticationService/RequestHelper_Unauthorized", "tokens not valid");
            }
            unauthorizedAttempts++;
        }

        /// <summary>
        /// With offline set, it returns Failed without reading any tokens. In demo mode the
        /// shortcut applies only after the terms have been accepted; otherwise it goes on to the
        /// normal stored-token check.
        /// </summary>
        public async Task<AuthenticationResult> TryAuthenticate(bool offline = false)
        {
            if (offline)
            {
                return AuthenticationResult.Failed;
            }

            if (App.Instance.Mode == AppMode.Demo && LocalStorageHelper.HasAcceptedTandC)
            {
                App.UserName = "Demo";
                return AuthenticationResult.Success;
            }

            if (await CheckAndRefreshTokens())
            {
                return await VerifyEmailAddress();
            }

            return AuthenticationResult.Failed;
        }


        /// <summary>
        /// Accepts stored tokens for up to two days past expires_at. For example, tokens expiring
        /// Monday 10:00 UTC pass until Wednesday 10:00 UTC. The user name and access token are
        /// installed even when it returns Failed.
        /// </summary>
        public async Task<AuthenticationResult> CheckOfflineTokenAvailability()
        {
            AccessTokenResult tokens = await LocalStorageHelper.GetTokens();
            if (tokens == null)
            {
                return AuthenticationResult.Failed;
            }

            GetUserData(tokens);
            RequestHelper.AccessToken = tokens.access_token;

            if (DateTime.UtcNow < tokens.expires_at.AddDays(2)) //token still within the offline grace period
            {
                return AuthenticationResult.Success;
            }

            return AuthenticationResult.Failed;
        }

        /// <summary>
        /// A positive answer is cached in LocalStorageHelper.HasEmailAddress, so later logins skip
        /// the remote call. A negative answer is not cached and is asked again each time.
        /// </summary>
        private async Task<AuthenticationResult> VerifyEmailAddress()
        {
            try
            {
                if (LocalStorageHelper.HasEmailAddress)
                {
                    return AuthenticationResult.Success;
                }
                var emailResponse = await App.DataService.HasEmailAddress();
                if (emailResponse)
                {
                    LocalStorageHelper.HasEmailAddress = true;
                    return AuthenticationResult.Success;
                }
                return AuthenticationResult.SuccessWithoutEmailAddress;
            }
            catch (Exception e)
            {
                App.Logger.LogException("AuthenticationService/VerifyEmailAddress", e);
                //If the connection is temporarily lost while checking the email address, proceed anyway
                return AuthenticationResult.Success;
            }
        }

        /// <summary>
        /// Interactive login. In demo mode, App.TestAuthenticationFailed lets the test suites force
        /// a Failed result. Outside demo mode, stored tokens are tried before the browser is
        /// opened.
        /// </summary>
        public async Task<AuthenticationResult> Authenticate()
        {
            try
            {
                if (App.Instance.Mode == AppMode.Demo)
                {
                    if (App.TestAuthenticationFailed)
                    {
                        return AuthenticationResult.Failed;
                    }

                    App.Instance.CheckAppAvailability();

                    App.UserName = "Demo";
                    return AuthenticationResult.Success;
                }

                AccessTokenResult tokens = await LocalStorageHelper.GetTokens();
                GetUserData(tokens);

                // Stored tokens that are still valid, or that refresh successfully, avoid the
                // browser entirely.
                if (tokens != null && await CheckAndRefreshTokens())
                {
                    return await VerifyEmailAddress();
                }

                // A fresh verifier is made for each attempt. It must be set before CreateChallenge
                // runs below and before RetrieveAccessToken reads it.
                codeVerifier = CreateCodeVerifier();

                // The callback parameters are joined with %26 rather than & because the whole
                // authorize URL is the value of ReturnUrl on the login page. The nonce is a GUID
                // without dashes. The offline_access scope is what asks the server for a refresh
                // token.
                WebAuthenticatorResult authResult = await WebAuthenticator.AuthenticateAsync(
                    new Uri($"{_authUrl}ReturnUrl=/connect/authorize/callback?client_id={_clientId}%26response_type=code%26code_challenge={CreateChallenge(codeVerifier)}%26code_challenge_method=S256%26redirect_uri=galdelinscheme://%26grant_type=authorization_code%26nonce={Guid.NewGuid().ToString("N")}%26scope=valroren.all%20pushnotifications.all%20offline_access"),
                    new Uri("galdelinscheme://"));

                // A result without a code parameter is treated as a cancellation, not as an error.
                if (!authResult.Properties.Any(p => p.Key == "code"))
                    return AuthenticationResult.UserCancel;

                string code = authResult.Properties["code"];

                tokens = await RetrieveAccessToken(code, _tokenUrl, _clientId, "galdelinscheme://");
                // A failed exchange keeps the stored tokens and reports Exception.
                if (tokens?.access_token == null)
                {
                    return AuthenticationResult.Exception;
                }

                // The tokens are saved before use so that CheckAndRefreshTokens finds them on the
                // next start.
                await LocalStorageHelper.SaveTokens(tokens);
                RequestHelper.AccessToken = tokens.access_token;
                GetUserData(tokens);

                // Offline mode is switched off on each path where a usable token was obtained,
                // here and in CheckAndRefreshTokens.
                App.InvokeOfflineMode(false);

                return await VerifyEmailAddress();
            }
            catch (OperationCanceledException)
            {
                //User canceled via webview (us)
                //Device cancelled via authentication page (them)
                return AuthenticationResult.UserCancel;
            }
            catch (Exception e)
            {
                // The log entry includes the login base URL alongside the exception text.
                App.Logger.Log(LogType.Exception, $"AuthenticationService/Authenticate", $"url:{_authUrl}, ex:{e}", e);
                return AuthenticationResult.Exception;
            }
        }

        /// <summary>
        /// sets the UserName public property 
        /// </summary>
        /// <param name="tokens"></param>
        public void GetUserData(AccessTokenResult tokens)
        {

            // Returns without change when there is no access token. ReadJwtToken only decodes the
            // token, without checking its signature or expiry, and throws on a malformed token, so
            // the exception goes to the caller.
            if (tokens == null || string.IsNullOrEmpty(tokens.access_token))
            {
                return;
            }

            var handler = new JwtSecurityTokenHandler();
            JwtSecurityToken accessToken = handler.ReadJwtToken(tokens.access_token);
            var nameClaim = accessToken?.Claims?.FirstOrDefault(b => b.Type == "name");

            if (nameClaim != null)
            {
                // When the token has no name claim, App.UserName keeps its previous value.
                App.UserName = nameClaim.Value;
            }
        }

        /// <summary>
        /// Returns true when the stored tokens are usable. A token counts as unexpired until two
        /// minutes before expires_at, so one expiring at 12:00 is refreshed from 11:58. Otherwise
        /// the refresh token is exchanged and the new set is saved. Any exception gives false.
        /// </summary>
        private async Task<bool> CheckAndRefreshTokens()
        {
            try
            {
                AccessTokenResult tokens = await LocalStorageHelper.GetTokens();
                if (tokens == null) 
                {
                    return false;
                }

                GetUserData(tokens);
                // Set before the expiry test. If a refresh follows, RefreshAccessToken sets it to
                // null before posting.
                RequestHelper.AccessToken = tokens.access_token;

                if (DateTime.UtcNow < tokens.expires_at.AddMinutes(-2)) //has not expired
                {
                    App.InvokeOfflineMode(false); 
                    return true;
                }

                AccessTokenResult tokenResult = await RefreshAccessToken(tokens.refresh_token);

                if (tokenResult?.access_token == null)
                {
                    return false;
                }

                // The refresh response replaces every stored token. If it carries no
                // refresh_token, the next RefreshAccessToken call returns null without making a
                // request.
                await LocalStorageHelper.SaveTokens(tokenResult);
                RequestHelper.AccessToken = tokenResult.access_token;
                SaveTokenClaims(tokenResult.access_token);
                App.InvokeOfflineMode(false);
                return true;
            }
            catch (Exception e)
            {
                App.Logger.Log(LogType.Exception, $"AuthenticationService/CheckAndRefreshTokens", $"ex:{e}", e);
                return false;
            }
        }

        /// <summary>
        /// Exchanges the authorization code at the token endpoint. It sends the codeVerifier from
        /// the current Authenticate call so the server can match it with the challenge sent
        /// earlier.
        /// </summary>
        private async Task<AccessTokenResult> RetrieveAccessToken(string code, string tokenUrl, string clientId, string redirect_uri)
        {
            try
            {
                var formContent = new List<KeyValuePair<string, string>>();
                formContent.Add(new KeyValuePair<string, string>("code", code));
                formContent.Add(new KeyValuePair<string, string>("redirect_uri", redirect_uri));
                formContent.Add(new KeyValuePair<string, string>("grant_type", "authorization_code"));
                formContent.Add(new KeyValuePair<string, string>("client_id", clientId));
                formContent.Add(new KeyValuePair<string, string>("code_verifier", codeVerifier));

                // Returns null when the post or the parse throws; Authenticate then reports
                // Exception without saving anything.
                return JsonConvert.DeserializeObject<AccessTokenResult>(await RequestHelper.Post(tokenUrl, formContent));
            }
            catch (Exception e)
            {
                App.Logger.Log(LogType.Exception, $"AuthenticationService/RetrieveAccessToken", $"ex:{e}", e);
                return null;
            }
        }

        /// <summary>
        /// Returns null without making a request when there is no refresh token. Errors are logged
        /// and also give null.
        /// </summary>
        private async Task<AccessTokenResult> RefreshAccessToken(string refreshToken)
        {
            if (refreshToken == null) return null;

            try
            {
                var formContent = new List<KeyValuePair<string, string>>();
                formContent.Add(new KeyValuePair<string, string>("refresh_token", refreshToken));
                formContent.Add(new KeyValuePair<string, string>("grant_type", "refresh_token"));
                formContent.Add(new KeyValuePair<string, string>("client_id", _clientId));

                /*
                 * Setting this to null to prevent any silly token recursion
                 * If the access and refresh tokens are not valid users will not get a valid token to return
                 * The initial https request will just be blocked
                 */
                RequestHelper.AccessToken = null;

                return JsonConvert.DeserializeObject<AccessTokenResult>(await RequestHelper.Post(_tokenUrl, formContent));
            }
            catch (Exception e)
            {
                App.Logger.Log(LogType.Exception, $"AuthenticationService/RefreshAccessToken", $"ex:{e}", e);
                return null;
            }
        }

        /// <summary>
        /// Builds the PKCE verifier. The 64 random bytes become 88 Base64 characters, the last two
        /// of them = padding. Dropping the padding leaves 86 base64url characters.
        /// </summary>
        private string CreateCodeVerifier()
        {
            return Convert.ToBase64String(WinRTCrypto.CryptographicBuffer.GenerateRandom(64))
                .Replace("+", "-")
                .Replace("/", "_")
                .Replace("=", "");
        }

        /// <summary>
        /// Builds the S256 challenge. The SHA-256 digest of the verifier's UTF-8 bytes is 32 bytes,
        /// which Base64 encodes as 44 characters with one = pad. Dropping the pad leaves a
        /// 43-character base64url string.
        /// </summary>
        private string CreateChallenge(string verifier)
        {
            var hasher = WinRTCrypto.HashAlgorithmProvider.OpenAlgorithm(PCLCrypto.HashAlgorithm.Sha256);
            var challengeBuffer = hasher.HashData(WinRTCrypto.CryptographicBuffer.CreateFromByteArray(Encoding.UTF8.GetBytes(verifier)));

            WinRTCrypto.CryptographicBuffer.CopyToByteArray(challengeBuffer, out byte[] challengeBytes);
            return Convert.ToBase64String(challengeBytes)
                .Replace("+", "-")
                .Replace("/", "_")
                .Replace("=", "");
        }

        /// <summary>
        /// Returns early on a null or empty token. Any error from parsing the token is logged and
        /// not rethrown.
        /// </summary>
        private static void SaveTokenClaims(string accessToken)
        {
            if (string.IsNullOrEmpty(accessToken))
            {
                return;
            }
            try
            {
                var handler = new JwtSecurityTokenHandler();
                JwtSecurityToken dToken = handler.ReadJwtToken(accessToken);
                var hasMobilePin = dToken?.Claims?.FirstOrDefault(b => b.Type == "UserHasMobilePin");
            }
            catch (Exception ex)
            {
                App.Logger.LogException("AuthenticationService.SaveTokenClaims", ex);
            }
        }
    }

    /// <summary>
    /// Newtonsoft fills this from the token endpoint's JSON, matching these snake_case property
    /// names to the response fields. expires_in is kept as a string. expires_at is the value that
    /// all expiry checks compare with UTC now.
    /// </summary>
    public class AccessTokenResult
    {
        public string access_token { get; set; }
        public string token_type { get; set; }
        public string expires_in { get; set; }
        public string refresh_token { get; set; }
        public DateTime expires_at { get; set; }
    }
}
