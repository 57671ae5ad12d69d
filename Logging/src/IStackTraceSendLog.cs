/*
 * Sends a finished crash report and returns whether it was delivered.
 */
namespace Logging
{
    public interface IStackTraceSendLog
    {
        bool PostStackTrace(StackTraceInfo stacktraceInfo);
    }
}
