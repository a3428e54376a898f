// Stand-in for the Microsoft.AppCenter package: App.OnStart calls AppCenter.Start(secret, typeof(Analytics),
// typeof(Crashes)). No data leaves the machine; the call is recorded for the head and the tests.
using System;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        private static readonly object Gate = new object();
        private static Type[] services = new Type[0];

        /// <summary>
        /// The app secret given to the last Start call, or null before Start.
        /// </summary>
        public static string AppSecret { get; private set; }

        /// <summary>
        /// The services given to the last Start call (empty before Start).
        /// </summary>
        public static Type[] Services
        {
            get
            {
                lock (Gate)
                {
                    return (Type[])services.Clone();
                }
            }
        }

        public static void Start(string appSecret, params Type[] services)
        {
            lock (Gate)
            {
                AppSecret = appSecret;
                AppCenter.services = services == null ? new Type[0] : (Type[])services.Clone();
            }
        }

        internal static bool IsStarted(Type service)
        {
            lock (Gate)
            {
                return AppSecret != null && Array.IndexOf(services, service) >= 0;
            }
        }
    }
}
