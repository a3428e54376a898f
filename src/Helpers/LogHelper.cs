/*
 * Sends app logs to App Center. Every Log call becomes an Analytics event whose name is built from
 * the app version, the app mode, the upper-cased log type and this instance's session id.
 * Exceptions are also reported through Crashes.TrackError and, when local logging or tests are on,
 * kept in App.LogRecords. Failures inside logging are swallowed so callers are not interrupted.
 */
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using Galdelin.Valroren.Pro.Core.Enums;
using Galdelin.Valroren.Pro.Core.Models;

namespace Galdelin.Valroren.Pro.Core.Helpers
{
    public class LogHelper
    {

        /// <summary>
        /// Fixed for each instance; constructing a LogHelper advances the stored session counter
        /// through GetLogSession.
        /// </summary>
        public readonly string Session;

        /// <summary>
        /// Prefixes all log messages with eg. "SIM " when running on an iOS simulator
        /// </summary>
        private readonly string simulatorPrefix = "";

        private readonly string debugPrefix = "";

        public LogHelper(bool isRunningOniOSSimulator)
        {
            Session = LocalStorageHelper.GetLogSession();
            if (isRunningOniOSSimulator)
            {
                simulatorPrefix = "SIM ";
            }
        }

        public async void CheckEnabled()
        {
            await Analytics.IsEnabledAsync();
            await Crashes.IsEnabledAsync();
        }

        /// <summary>
        /// Logs only waits longer than 3 seconds: 4.2 s becomes a Performance event with the
        /// message "4.2s". No TimeSpan is passed, so the "elapsed" property is not added.
        /// </summary>
        public void LogPerformance(string source, DateTime startUtc)
        {
            var seconds = (DateTime.UtcNow - startUtc).TotalSeconds;
            if (seconds > 3)
            {
                Log(LogType.Performance, source, $"{seconds}s");
            }
        }

        public void LogException(string source, Exception ex, string message = "")
        {
            Log(LogType.Exception, source, message, ex);
        }

        public void Log(LogType logType, string source, string message, TimeSpan? timeSpan = null)
        {
            Log(logType, source, message, null, timeSpan);
        }
        /// <summary>
        /// Example event name: "&lt;version&gt; &lt;mode&gt; EXCEPTION &lt;session&gt;". On a
        /// simulator the session is preceded by "SIM ".
        /// </summary>
        public void Log(LogType logType, string source, string message, Exception ex, TimeSpan? timeSpan = null)
        {
            try
            {
                string eventName = $"{VersionTracking.CurrentVersion} {App.AppViewModel.Mode} {debugPrefix}{logType.ToString().ToUpper()} {simulatorPrefix}{Session}";
                source = $"{App.AppViewModel.Mode} {source}";

                // Only Exception entries swap in the exception text; WebException entries keep the
                // message the caller built.
                if (logType == LogType.Exception && ex != null)
                {
                    message = ex.ToString();
                }

                var logProps = new Dictionary<string, string>
                {
                    { "source", source },
                    { "message", message }
                };

                if (logType == LogType.Exception || logType == LogType.WebException)
                {
                    Crashes.TrackError(ex, logProps);
                    if (App.CollectLocalLogging || App.IsRunningTests)
                    {
                        var logRecord = new LogRecord()
                        {
                            LogType = logType,
                            Exception = ex,
                            Message = message
                        };
                        App.LogRecords.Add(logRecord);
                    }

                }
                else if (logType == LogType.Performance && timeSpan != null)
                {
                    // Only Performance entries that come with a TimeSpan get this property, so 1.5
                    // seconds is sent as "1500ms".
                    logProps.Add("elapsed", $"{timeSpan.Value.TotalMilliseconds}ms");
                }

                Analytics.TrackEvent(eventName, logProps);
            }
            catch (Exception)
            {
            }
        }

        public void LogView(string view)
        {
            try
            {
                // Strips the pages namespace so a full type name is logged as the short page name.
                // All views are sent under one "<version> VIEWS" event.
                view = view.Replace("Galdelin.Valroren.Pro.Core.Pages.", "");
                var props = new Dictionary<string, string>() { { "view", view } };
                var title = VersionTracking.CurrentVersion + " " + debugPrefix + "VIEWS";
                Analytics.TrackEvent(title, props);
                view = debugPrefix + view;
            }
            catch (Exception)
            {

            }
        }
    }
}
