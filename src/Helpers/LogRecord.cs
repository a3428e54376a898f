/*
 * One exception entry kept in memory, added to App.LogRecords by LogHelper.Log.
 */
using Galdelin.Valroren.Pro.Core.Enums;
using System;

namespace Galdelin.Valroren.Pro.Core.Helpers
{
    public class LogRecord
    {
        public LogType LogType { get; set; }
        public string Message { get; set; }
        public Exception Exception { get; set; }
    }

}
