using System.Collections.Generic;
using System.IO;
using System.Net;
using AuthenticationManager;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Parser.Parsers.Base;

namespace Parser.Parsers.YouTubeParser
{
    /// <summary>
    /// Parses a YouTube watch page from the player response that the page embeds.
    /// </summary>
    public class YouTubeParser : ParserBase
    {
        public YouTubeParser(AuthenticatorBase authenticator)
            : base(authenticator)
        {
        }

        public override ParserId GetParserId()
        {
            return ParserId.YouTube;
        }

        public override bool IsTitleSupported(string title)
        {
            return title.Contains(" - YouTube");
        }

        public override string FixTitle(string title)
        {
            return title.Replace(" - YouTube", "");
        }

        public override string GetSource()
        {
            return "YouTube";
        }

        public override ParseResult EmptyParseResult()
        {
            return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "");
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            int start = parseConfig.PageContent.IndexOf("ytInitialPlayerResponse");
            if (start == -1)
            {
                return EmptyParseResult();
            }
            start = parseConfig.PageContent.IndexOf('{', start);
            JObject player = JObject.Load(new JsonTextReader(new StringReader(parseConfig.PageContent.Substring(start))));

            // Only entries with a plain url are taken; the convention is VimeoParser's: formats
            // carry audio, adaptive video has bitrate -1 and adaptive audio height 0.
            List<VideoLink> links = new List<VideoLink>();
            foreach (JToken format in player.SelectTokens("streamingData.formats[?(@.url)]"))
            {
                links.Add(new VideoLink((string)format["url"], new FormatInfo(GetExtension(format), (int?)format["height"] ?? 0, 128, false, false)));
            }
            foreach (JToken format in player.SelectTokens("streamingData.adaptiveFormats[?(@.url)]"))
            {
                bool isAudio = ((string)format["mimeType"]).StartsWith("audio/");
                links.Add(new VideoLink((string)format["url"], new FormatInfo(GetExtension(format), (int?)format["height"] ?? 0, isAudio ? (int)format["bitrate"] / 1000 : -1, false, false)));
            }

            JToken details = player["videoDetails"];
            return new VideoParseResult(null, links, null, GetSource(), (string)details["title"], (int)details["lengthSeconds"],
                (string)details["thumbnail"]["thumbnails"].Last["url"], "", AuthenticationNeededReason.None, parseConfig.Url, (string)details["author"], "");
        }

        /// <summary>
        /// "video/mp4; codecs=..." gives "mp4".
        /// </summary>
        private static string GetExtension(JToken format)
        {
            return ((string)format["mimeType"]).Split(';')[0].Split('/')[1];
        }

        /// <summary>
        /// True when the page says Restricted Mode is on and a retry may be made: the PREF cookie
        /// that turns Restricted Mode off is then set for the retry.
        /// </summary>
        public static bool CheckAndHandleRestrictedContent(ParseConfig parseConfig, AuthenticatorBase authenticator)
        {
            if (parseConfig.PageContent.Contains("Restricted Mode is enabled") && parseConfig.Depth >= 0 && authenticator != null)
            {
                authenticator.GetCookieContainer().Add(new Cookie("PREF", "f2=8000000", "/", ".youtube.com"));
                return true;
            }
            return false;
        }
    }
}
