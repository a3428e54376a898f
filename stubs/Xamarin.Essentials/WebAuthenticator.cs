// Stand-in for Xamarin.Essentials.WebAuthenticator: the browser the phone opens for a sign-in.
// It does the browser's part with an HttpClient: GET the start URL, follow each redirect
// (relative or absolute, keeping cookies) until one points at the callback URL's scheme, and
// hand back that URL's query and fragment parameters. A page that stops the chain (any answer
// that is not a redirect) or a failed request ends it the way a user closing the browser does:
// with a TaskCanceledException.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class WebAuthenticator
    {
        private const int MaxRedirects = 30;

        private static readonly object gate = new object();
        private static readonly List<Uri> startUrls = new List<Uri>();
        private static bool cancelNext;

        public static async Task<WebAuthenticatorResult> AuthenticateAsync(Uri url, Uri callbackUrl)
        {
            if (url == null)
            {
                throw new ArgumentNullException(nameof(url));
            }

            if (callbackUrl == null)
            {
                throw new ArgumentNullException(nameof(callbackUrl));
            }

            bool cancel;
            lock (gate)
            {
                startUrls.Add(url);
                cancel = cancelNext;
                cancelNext = false;
            }

            if (cancel)
            {
                throw new TaskCanceledException("The sign-in was cancelled by the user (test hook).");
            }

            var handler = new HttpClientHandler
            {
                AllowAutoRedirect = false,
                UseCookies = true,
                CookieContainer = new CookieContainer()
            };

            using (var client = new HttpClient(handler))
            {
                Uri current = url;
                for (int redirect = 0; redirect < MaxRedirects; redirect++)
                {
                    string location = await GetRedirectLocation(client, current).ConfigureAwait(false);

                    if (IsCallback(location, callbackUrl))
                    {
                        return new WebAuthenticatorResult(ReadParameters(location));
                    }

                    // A relative Location is resolved against the page that sent it.
                    current = new Uri(current, location);
                }
            }

            throw new TaskCanceledException($"The sign-in did not reach {callbackUrl} within {MaxRedirects} redirects.");
        }

        /// <summary>
        /// Test hook: when true, the next AuthenticateAsync ends as if the user closed the browser
        /// (TaskCanceledException) without any request; the flag resets itself.
        /// </summary>
        public static bool CancelNext
        {
            get
            {
                lock (gate)
                {
                    return cancelNext;
                }
            }
            set
            {
                lock (gate)
                {
                    cancelNext = value;
                }
            }
        }

        /// <summary>
        /// Test hook: the start URLs AuthenticateAsync was called with so far, oldest first (a
        /// copy).
        /// </summary>
        public static List<Uri> Started
        {
            get
            {
                lock (gate)
                {
                    return new List<Uri>(startUrls);
                }
            }
        }

        /// <summary>
        /// Test hook: forgets the recorded start URLs and the pending cancel.
        /// </summary>
        public static void ClearRecorded()
        {
            lock (gate)
            {
                startUrls.Clear();
                cancelNext = false;
            }
        }

        /// <summary>
        /// GETs the page and gives the raw Location of its redirect. Anything else, a failed
        /// request included, is the user giving up.
        /// </summary>
        private static async Task<string> GetRedirectLocation(HttpClient client, Uri url)
        {
            HttpResponseMessage response;
            try
            {
                response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
            }
            catch (HttpRequestException ex)
            {
                throw new TaskCanceledException($"The sign-in page {url} could not be loaded: {ex.Message}", ex);
            }

            using (response)
            {
                int status = (int)response.StatusCode;
                string location = null;
                if (response.Headers.TryGetValues("Location", out IEnumerable<string> values))
                {
                    location = values.FirstOrDefault();
                }

                if (status < 300 || status > 399 || string.IsNullOrEmpty(location))
                {
                    throw new TaskCanceledException($"The sign-in stopped at {url} ({status} {response.ReasonPhrase}) before the callback.");
                }

                return location;
            }
        }

        private static bool IsCallback(string location, Uri callbackUrl)
        {
            return location.StartsWith(callbackUrl.Scheme + ":", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Query parameters, then fragment parameters, form-decoded ("+" is a space).
        /// </summary>
        private static Dictionary<string, string> ReadParameters(string callback)
        {
            var parameters = new Dictionary<string, string>();

            string fragment = null;
            int hash = callback.IndexOf('#');
            if (hash >= 0)
            {
                fragment = callback.Substring(hash + 1);
                callback = callback.Substring(0, hash);
            }

            int question = callback.IndexOf('?');
            if (question >= 0)
            {
                AddParameters(parameters, callback.Substring(question + 1));
            }

            if (fragment != null)
            {
                AddParameters(parameters, fragment);
            }

            return parameters;
        }

        private static void AddParameters(Dictionary<string, string> parameters, string text)
        {
            foreach (string pair in text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                string key = Decode(equals >= 0 ? pair.Substring(0, equals) : pair);
                string value = equals >= 0 ? Decode(pair.Substring(equals + 1)) : string.Empty;
                if (key.Length > 0)
                {
                    parameters[key] = value;
                }
            }
        }

        private static string Decode(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }
    }
}
