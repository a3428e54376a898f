/*
 * Lists log entry categories, numbered from 0 in declared order, so reordering members changes
 * their numeric values.
 */
namespace Galdelin.Valroren.Pro.Core.Enums
{
    public enum LogType
    {
        Exception,
        Warning,
        Info,
        Verbose,
        DataConflict,
        Event,
        AppTestFail,
        AppTestSuccess,
        Performance,
        WebException,
    }
}
