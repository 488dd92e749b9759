/*
 * Checks that the log file path sits under a redirected LOCALAPPDATA folder, and that the encoder
 * XORs each character with a repeating key.
 */
using ClientLiteUtils;
using Xunit;

namespace ClientLite.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void BuildLlfFilePath_IsUnderLocalAppDataWithPrefixAndDate()
        {
            var sOld = Environment.GetEnvironmentVariable("LOCALAPPDATA");
            var sTemp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // The variable is process-wide, so it is restored in finally, and test parallelization
            // is turned off for the assembly.
            Environment.SetEnvironmentVariable("LOCALAPPDATA", sTemp);
            try
            {
                var sPath = Utils.BuildLlfFilePath("Test", "1234567_");
                Assert.StartsWith(sTemp, sPath);
                Assert.Contains("Test", sPath);
                // The file name ends with the prefix, today's date as dd_MM_yyyy, then .llf.
                Assert.EndsWith("1234567_" + DateTime.Now.ToString("dd_MM_yyyy") + ".llf", sPath);
                // Deletes the folder that holds the path, with its contents.
                Directory.Delete(Path.GetDirectoryName(sPath), true);
            }
            finally
            {
                Environment.SetEnvironmentVariable("LOCALAPPDATA", sOld);
            }
        }

        [Fact]
        public void LlfEncode_XorsWithKeyAndKeepsCharWhoseXorIsZero()
        {
            var sEncoded = Utils.LLFEncode.Encode("AbA", "AB");
            // 'A'^'A' is 0, so 'A' is kept; 'b'^'B' = 0x20; the key wraps for the third char
            Assert.Equal("A A", sEncoded);
        }
    }
}
