using System;
using System.Linq;
using Newtonsoft.Json;

namespace Parser.Parsers.Base
{
    public static class Utils
    {
        /// <summary>
        /// "m:ss", or "h:mm:ss" from an hour; 75 gives "1:15".
        /// </summary>
        public static string SecondsToString(int seconds)
        {
            TimeSpan time = TimeSpan.FromSeconds(seconds);
            if (time.TotalHours >= 1)
            {
                return (int)time.TotalHours + ":" + time.ToString(@"mm\:ss");
            }
            return time.Minutes + ":" + time.ToString("ss");
        }

        public static string RemoveAllButNumbers(string text)
        {
            return new string(text.Where(c => c >= '0' && c <= '9').ToArray());
        }

        /// <summary>
        /// Throws FormatException on text that is no number.
        /// </summary>
        public static int ParseInt(string text)
        {
            return int.Parse(text);
        }

        /// <summary>
        /// Decodes the escapes of a JSON string's body, such as \" and \u00e9.
        /// </summary>
        public static string ParseJsonString(string text)
        {
            return JsonConvert.DeserializeObject<string>("\"" + text + "\"");
        }
    }
}
