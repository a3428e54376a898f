/*
 * Checks three client-side rules: which failed requests raise ValrorenClient's Unauthorized event,
 * how far past expiry stored tokens still allow an offline login, and how notification data reads
 * an int. The 401 test runs a throwaway loopback server so a real HTTP status comes back through
 * RequestHelper. The tests in this collection share one app, so each test saves the static state
 * it touches (the web-exception hook, user name, access token, stored tokens) and restores it in a
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Sockets;
using System.Security.Claims;
using System.Threading.Tasks;
using Galdelin.Valroren.Pro.Core;
using Galdelin.Valroren.Pro.Core.Clients;
using Galdelin.Valroren.Pro.Core.Helpers;
using Galdelin.Valroren.Pro.Core.Services;
using Xamarin.Essentials;
using Xunit;

namespace Galdelin.Valroren.Pro.Tests
{
    /// <summary>
    /// Rules of the calls to the outside: the tracking API's 401, the stored tokens' offline grace
    /// and the numbers a push notification carries.
    /// </summary>
    [Collection(RuleTestsApp.Name)]
    public class ClientRuleTests
    {
        /// <summary>
        /// Only the first case raises the event: a 401 under the client's base. A 500 under the
        /// same base does not, and neither does a 401 on a path outside the base.
        /// </summary>
        [Theory]
        [InlineData("/api/v1/Units", HttpStatusCode.Unauthorized, true)]
        [InlineData("/api/v1/Units", HttpStatusCode.InternalServerError, false)]
        [InlineData("/sheets/gviz/tq", HttpStatusCode.Unauthorized, false)]
        public async Task ValrorenClient_RaisesUnauthorizedOnlyForA401UnderItsBase(string path, HttpStatusCode status, bool raised)
        {
            // The hook is static and the client built below may replace it, so it is put back in
            // finally to keep other tests from running with this client's handler.
            var previousHook = RequestHelper.HandleWebException;
            // Disposed when the method ends, after the finally block has restored the hook.
            using var server = new AnsweringServer(status);
            try
            {
                // The base is Root + "/api", so "/api/v1/Units" lies under it and
                // "/sheets/gviz/tq" does not.
                var client = new ValrorenClient(App.Logger, server.Root + "/api");
                int unauthorized = 0;
                client.Unauthorized += (s, e) => unauthorized++;

                // The request goes through RequestHelper.Get, not the client, and yields null for
                // both error statuses, so the event count is the only thing that tells the cases
                // apart.
                Assert.Null(await RequestHelper.Get(server.Root + path));
                Assert.Equal(raised ? 1 : 0, unauthorized);
            }
            finally
            {
                RequestHelper.HandleWebException = previousHook;
            }
        }

        /// <summary>
        /// expires_in is days times 86400 seconds: -1 stores a token one day past expiry, which the
        /// two-day grace still accepts; -3 stores one three days past, which fails.
        /// </summary>
        [Theory]
        [InlineData(-1, AuthenticationResult.Success)]
        [InlineData(-3, AuthenticationResult.Failed)]
        public async Task OfflineLogin_AcceptsStoredTokensUpToTwoDaysPastTheirExpiry(int expiresInDays, AuthenticationResult expected)
        {
            // Saved so that finally can restore them, whatever the offline check leaves behind.
            var userName = App.UserName;
            var accessToken = RequestHelper.AccessToken;
            try
            {
                // An unsigned token carrying only a name claim; the expiry under test is set
                // through expires_in.
                var jwt = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(claims: new[] { new Claim("name", "Jan") }));
                // For -1 this stores expires_in "-86400".
                await LocalStorageHelper.SaveTokens(new AccessTokenResult { access_token = jwt, refresh_token = "refresh", expires_in = (expiresInDays * 86400).ToString() });

                Assert.Equal(expected, await App.AuthenticationService.CheckOfflineTokenAvailability());
            }
            finally
            {
                // Removing the stored tokens keeps later tests from finding them.
                SecureStorage.Remove("access_token");
                SecureStorage.Remove("refresh_token");
                App.UserName = userName;
                RequestHelper.AccessToken = accessToken;
            }
        }

        [Theory]
        [InlineData("12", 12)]
        [InlineData(null, -1)]
        [InlineData("abc", -1)]
        public void NotificationData_GetInt_GivesMinusOneForAMissingOrNonNumericValue(string messageId, int expected)
        {
            // "action" is always present, so only the messageId entry varies between cases.
            var data = new Dictionary<string, string> { ["action"] = "1" };
            // In the null case the key is left out entirely rather than stored with a null value.
            if (messageId != null)
            {
                data["messageId"] = messageId;
            }

            Assert.Equal(expected, data.GetInt("messageId"));
        }

        /// <summary>
        /// A server on a free loopback port that answers every request with one status.
        /// </summary>
        private sealed class AnsweringServer : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();

            public string Root { get; }

            public AnsweringServer(HttpStatusCode status)
            {
                // Port 0 makes the OS pick a free port; the probe reads it and stops so
                // HttpListener can bind it.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Root = $"http://127.0.0.1:{port}";
                // HttpListener prefixes must end with a slash.
                listener.Prefixes.Add(Root + "/");
                listener.Start();
                // Answers requests in the background until the listener closes.
                Task.Run(async () =>
                {
                    while (listener.IsListening)
                    {
                        try
                        {
                            // Throws once Dispose closes the listener; the catch below then ends
                            // the loop.
                            var context = await listener.GetContextAsync();
                            context.Response.StatusCode = (int)status;
                            context.Response.Close();
                        }
                        catch (Exception)
                        {
                            return;
                        }
                    }
                });
            }

            /// <summary>
            /// Closing stops IsListening and makes the pending GetContextAsync throw, which ends
            /// the loop.
            /// </summary>
            public void Dispose() => listener.Close();
        }
    }
}
