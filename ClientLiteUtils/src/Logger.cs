/*
 * Logging contract: each message carries a severity, Info unless given.
 */
namespace ClientLiteUtils;

public interface ILogger
{
    void Log(string message, LogLevel level = LogLevel.Info);
}

public enum LogLevel
{
    Debug = 0,
    Info = 1,
    Warning = 2,
    Error = 3,
    Critical = 4
}
