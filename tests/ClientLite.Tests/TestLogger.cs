/*
 * Keeps every logged message in a list that tests can read, and ignores the level.
 */
using ClientLiteUtils;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ClientLite.Tests
{
    public class TestLogger : ILogger
    {
        public readonly List<string> Lines = new List<string>();

        public void Log(string message, LogLevel level = LogLevel.Info)
        {
            // The lock keeps concurrent adds from corrupting the list.
            lock (Lines)
                Lines.Add(message);
        }
    }
}
