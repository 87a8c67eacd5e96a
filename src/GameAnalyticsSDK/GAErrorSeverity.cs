/*
 * Severity levels with Undefined as zero, then Debug through Critical ascending.
 */
namespace GameAnalyticsSDK
{
    public enum GAErrorSeverity
    {
        Undefined = 0,
        Debug,
        Info,
        Warning,
        Error,
        Critical
    }
}
