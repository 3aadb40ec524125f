namespace MIROLIX.Helpers
{
    /// <summary>
    /// Logging levels in declared order: MIROLIX_EventLogger writes a message when its level is
    /// not greater than the logger's level, so each level includes all the ones above it. Off is
    /// checked on its own and writes nothing.
    /// </summary>
    public enum eMIROLIX_SSLoggingLevel
    {
        Off,
        CriticalError,
        Error,
        Warning,
        Normal,
        Info,
        Verbose,
        INCOMING_SCRIPT,    // Raw incoming message data
        Debug               // Raw socket data
    }
}
