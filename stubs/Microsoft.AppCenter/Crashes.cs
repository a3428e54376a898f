// Stand-in for the Microsoft.AppCenter.Crashes package: LogHelper reports exceptions with
// Crashes.TrackError(exception, properties), where the exception is null for web errors, and calls
// Crashes.IsEnabledAsync(). Errors are kept in memory (TrackedErrors) for the head and the tests;
// nothing is sent, and a null exception is recorded as given instead of throwing.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        private static readonly object Gate = new object();
        private static readonly List<TrackedError> Errors = new List<TrackedError>();

        /// <summary>
        /// A copy of every error tracked so far, oldest first. Errors tracked before
        /// AppCenter.Start are kept too.
        /// </summary>
        public static IReadOnlyList<TrackedError> TrackedErrors
        {
            get
            {
                lock (Gate)
                {
                    return Errors.ToArray();
                }
            }
        }

        /// <summary>
        /// True once AppCenter.Start has been given typeof(Crashes).
        /// </summary>
        public static Task<bool> IsEnabledAsync()
        {
            return Task.FromResult(AppCenter.IsStarted(typeof(Crashes)));
        }

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            var tracked = new TrackedError(exception, properties == null ? null : new Dictionary<string, string>(properties));
            lock (Gate)
            {
                Errors.Add(tracked);
            }
        }
    }

    /// <summary>
    /// One TrackError call: the exception (may be null) and a copy of the properties (null when
    /// none were given).
    /// </summary>
    public class TrackedError
    {
        public TrackedError(Exception exception, IReadOnlyDictionary<string, string> properties)
        {
            Exception = exception;
            Properties = properties;
        }

        public Exception Exception { get; }

        public IReadOnlyDictionary<string, string> Properties { get; }
    }
}
