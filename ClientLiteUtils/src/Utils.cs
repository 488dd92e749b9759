/*
 * Builds a dated, per-environment file path under local app data, creating the folder on the way,
 * and XOR-encodes strings with a repeating key.
 */
using System;
using System.IO;
using System.Text;

namespace ClientLiteUtils;

public class Utils
{
    public static string BuildLlfFilePath(string environmentName_in, string prefix_in = "CL_")
    {
        var path = @"%LOCALAPPDATA%\Lifesafer\ClientData\{Env}";
        // Day-first date, so there is one file name per day per prefix, e.g. CL_dd_MM_yyyy.llf.
        var format = @"dd_MM_yyyy";


        // get env and file name
        path = path.Replace("{Env}", environmentName_in ?? "DefaultEnv");
        path = System.Environment.ExpandEnvironmentVariables(path);

        // create directory if not exist
        Directory.CreateDirectory(path);

        // build filename with prefix
        var fileName = prefix_in + DateTime.Now.ToString(format) + ".llf";

        // combine path and filename
        return Path.Combine(path, fileName);
    }

    public class LLFEncode
    {
        private const string k_LLF_DATA_KEY = "YOUR_LLF_DATA_KEY";

        public static string Encode(string value, string key = k_LLF_DATA_KEY)
        {
            var builder = new StringBuilder();
            for (var i = 0; i < value.Length; i++)
            {
                // XOR with the key character at i modulo the key length, so the key repeats.
                var newChar = value[i] ^ key[i % key.Length];
                // Matching characters XOR to zero; the original character is then kept instead of
                // a null.
                builder.Append(newChar != 0 ? Convert.ToChar(newChar) : value[i]);
            }

            return builder.ToString();
        }
    }
}
