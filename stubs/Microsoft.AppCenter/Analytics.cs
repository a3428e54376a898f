// Stand-in for the Microsoft.AppCenter.Analytics package: LogHelper sends its events with
// Analytics.TrackEvent(name, properties) and calls Analytics.IsEnabledAsync(). Events are kept in
// memory (TrackedEvents) for the head and the tests; nothing is sent.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        private static readonly object Gate = new object();
        private static readonly List<TrackedEvent> Events = new List<TrackedEvent>();

        /// <summary>
        /// A copy of every event tracked so far, oldest first. Events tracked before
        /// AppCenter.Start are kept too.
        /// </summary>
        public static IReadOnlyList<TrackedEvent> TrackedEvents
        {
            get
            {
                lock (Gate)
                {
                    return Events.ToArray();
                }
            }
        }

        /// <summary>
        /// True once AppCenter.Start has been given typeof(Analytics).
        /// </summary>
        public static Task<bool> IsEnabledAsync()
        {
            return Task.FromResult(AppCenter.IsStarted(typeof(Analytics)));
        }

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            var tracked = new TrackedEvent(name, properties == null ? null : new Dictionary<string, string>(properties));
            lock (Gate)
            {
                Events.Add(tracked);
            }
        }
    }

    /// <summary>
    /// One TrackEvent call: the name and a copy of the properties (null when none were given).
    /// </summary>
    public class TrackedEvent
    {
        public TrackedEvent(string name, IReadOnlyDictionary<string, string> properties)
        {
            Name = name;
            Properties = properties;
        }

        public string Name { get; }

        public IReadOnlyDictionary<string, string> Properties { get; }
    }
}
