/*
 * Sends HTTP requests and returns the response body as a string, or null when anything fails.
 * Body-less GET, POST and DELETE requests go through HttpWebRequest, JSON bodies go through
 * WebRequest, and form posts go through HttpClient. Each adds a Bearer header from the shared
 * static AccessToken when one is set, though the JSON path can opt out. A WebException is first
 * awaited through the optional HandleWebException hook and then logged; any other exception is
 * only logged.
 */
using Galdelin.Valroren.Pro.Core.Enums;
using Galdelin.Valroren.Pro.Core.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Galdelin.Valroren.Pro.Core.Helpers
{
    public static class RequestHelper
    {
        /// <summary>
        /// Shared by every request; null or empty sends no Authorization header.
        /// </summary>
        public static string AccessToken { get; set; }

        public static async Task<string> Post(string requestUrl)
        {
            return await ExecuteRequest(requestUrl, "POST");
        }

        public static async Task<string> Get(string requestUrl)
        {
            return await ExecuteRequest(requestUrl, "GET");
        }
        public static async Task<string> Delete(string requestUrl)
        {
            return await ExecuteRequest(requestUrl, "DELETE");
        }

        public static async Task<string> Delete(string requestUrl, string postData)
        {
            return await ExecuteRequest(requestUrl, postData, "DELETE");
        }


        /// <summary>
        /// Awaited before the exception's response is disposed, so the hook can still read the
        /// failed response along with the URL.
        /// </summary>
        public static Func<WebException, string, Task> HandleWebException = null;

        private static async Task<string> ExecuteRequest(string requestUrl, string method)
        {
            try
            {
                App.Logger.Log(LogType.Info, "RequestHelper/ExecuteRequest", "requestUrl:" + requestUrl + ", method:" + method);
                // The cast to HttpWebRequest is what allows the Accept property to be set below.
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(requestUrl);
                if (!string.IsNullOrEmpty(AccessToken))
                {
                    httpWebRequest.Headers.Add("Authorization", $"Bearer {AccessToken}");
                }
                httpWebRequest.Accept = "application/json";
                httpWebRequest.Method = method;

                // A body-less POST still declares a Content-Length of 0, because HTTP servers may
                // reject a POST that sends no length.
                if (method == "POST")
                {
                    httpWebRequest.ContentLength = 0;
                }

                // EndGetResponse throws a WebException for error status codes, so those responses
                // reach the catch below instead of being read.
                var result = await Task.Factory.FromAsync(httpWebRequest.BeginGetResponse, httpWebRequest.EndGetResponse, null);
                using (result)
                {
                    return ReadStringFromResponse(result);
                }
            }
            catch (WebException webException)
            {
                if (HandleWebException != null)
                {
                    await HandleWebException(webException, requestUrl);
                }
                webException.Response?.Dispose();
                App.Logger.Log(LogType.WebException, "RequestHelper/ExecuteGetRequest/WebException" + method, $"requestUrl:{requestUrl}, ex: {webException}", webException);
                // Callers get the same null for network failures and for error statuses.
                return null;
            }
            catch (Exception ex)
            {
                App.Logger.Log(LogType.Exception, "RequestHelper/ExecuteGetRequest" + method, $"requestUrl:{requestUrl}, ex: {ex}", ex);
                return null;
            }
        }

        public static async Task<string> Post(string requestUrl, string postData, bool authenticate = true)
        {
            return await ExecuteRequest(requestUrl, postData, "POST", authenticate);
        }

        public static async Task<string> Put(string requestUrl, string postData)
        {
            return await ExecuteRequest(requestUrl, postData, "PUT");
        }

        private static async Task<string> ExecuteRequest(string requestUrl, string postData, string method, bool authenticate = true)
        {
            try
            {
                App.Logger.Log(LogType.Info, "RequestHelper/ExecuteRequest", "requestUrl:" + requestUrl + ", method:" + method);
                WebRequest webRequest = WebRequest.Create(requestUrl);
                webRequest.Method = method;
                webRequest.ContentType = "application/json";
                // The non-short-circuit & evaluates both sides; the header is added only when a
                // token is set and authenticate is true.
                if (!string.IsNullOrEmpty(AccessToken) & authenticate)
                {
                    webRequest.Headers.Add("Authorization", $"Bearer {AccessToken}");
                }

                // A null postData makes GetBytes throw, which lands in the general catch and
                // returns null.
                var bytes = Encoding.UTF8.GetBytes(postData);
                webRequest.ContentLength = bytes.Length;
                // The body is written synchronously, and its stream closed, before the response is
                // awaited.
                using (Stream stream = webRequest.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Close();
                }

                var result = await Task.Factory.FromAsync(webRequest.BeginGetResponse, webRequest.EndGetResponse, null);
                using (result)
                {
                    return ReadStringFromResponse(result);
                }
            }
            catch (WebException webEx)
            {
                if (HandleWebException != null)
                {
                    await HandleWebException(webEx, requestUrl);
                }
                webEx.Response?.Dispose();
                App.Logger.Log(LogType.WebException, "RequestHelper/ExecutePostRequest/WebException", $"requestUrl:{requestUrl}, method:{method}, ex: {webEx}", webEx);
                return null;
            }
            catch (Exception ex)
            {
                App.Logger.Log(LogType.Exception, "RequestHelper/ExecutePostRequest/Exception", $"requestUrl:{requestUrl}, method:{method}, ex: {ex}", ex);
                return null;
            }
        }

        /// <summary>
        /// Reads the whole body into one string; the caller's using block disposes the response.
        /// </summary>
        private static string ReadStringFromResponse(WebResponse result)
        {
            using (StreamReader reader = new StreamReader(result.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Sends postData as an application/x-www-form-urlencoded body, creating a new HttpClient
        /// for each call. SendAsync does not throw on an error status, so the body of an error
        /// response is returned just like a successful one.
        /// </summary>
        public static async Task<string> Post(string requestUrl, List<KeyValuePair<string, string>> postData)
        {
            string responseResult = string.Empty;
            try
            {
                App.Logger.Log(LogType.Info, "RequestHelper/Post", $"requestUrl:{requestUrl}, PostData:{postData}");
                using (var request = new HttpRequestMessage(HttpMethod.Post, requestUrl))
                {
                    request.Content = new FormUrlEncodedContent(postData);
                    using (var handler = new HttpClientHandler())
                    {
                        using (var httpClient = new HttpClient(handler))
                        {   
                            if (!string.IsNullOrEmpty(AccessToken))
                            {
                                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", AccessToken);
                            }
                            using (var response = await httpClient.SendAsync(request))
                            {
                                responseResult = await response.Content.ReadAsStringAsync();
                            }
                        }
                    }
                }
            }
            catch (WebException webEx)
            {
                if (HandleWebException != null)
                {
                    await HandleWebException(webEx, requestUrl);
                }
                App.Logger.Log(LogType.WebException, "RequestHelper/Post/WebException", $"requestUrl:{requestUrl}, PostData:{postData}, ex: {webEx}", webEx);
                return null;
            }
            catch (Exception ex)
            {
                App.Logger.Log(LogType.Exception, "RequestHelper/Post/Exception", $"requestUrl:{requestUrl}, PostData:{postData}, ex: {ex}", ex);
                return null;
            }

            return responseResult;
        }
    }
}
