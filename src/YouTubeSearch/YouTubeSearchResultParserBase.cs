/*
 * Base for parsers that read YouTube search result pages. ParseUrl turns any input into a results
 * URL before the shared parsing runs. A YouTube results URL keeps its query as already encoded,
 * while any other text is URL-encoded and used as the query itself. Requests go out with
 * browser-like headers, titles are never accepted, and download chunk sizes follow the main
 * YouTubeParser.
 */
using AuthenticationManager;
using Configuration;
using Newtonsoft.Json.Linq;
using Parser.Parsers.Base;
using Parser.Parsers.YouTubeParser;
using System.Net;
using System.Web;

namespace Parser.Parsers.YouTubeSearch
{
    public abstract class YouTubeSearchResultParserBase : ParserBase
    {
        protected YouTubeParser.YouTubeParser m_YouTubeParser;

        public YouTubeSearchResultParserBase(AuthenticatorBase authenticator, Parser.Parsers.YouTubeParser.YouTubeParser youTubeParser) : base(authenticator)
        {
            m_YouTubeParser = youTubeParser;
        }

        public override string GetSource()
        {
            return "YouTube";
        }

        public override bool IsTitleSupported(string title)
        {
            return false;
        }

        public override string FixTitle(string title)
        {
            return title;
        }

        public override ParseResult EmptyParseResult()
        {
            return new PlaylistParserResult(null, "",
                GetSource(), "", AuthenticationNeededReason.None, "", true, "", false);
        }

        protected override void AddSourceSpecificHeaders(HttpWebRequest req)
        {
            base.AddSourceSpecificHeaders(req);
            // Decompression is switched on so the page content handed to the parsers is text, not
            // gzip or deflate bytes.
            req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            req.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
            req.UserAgent = AuthenticatorBase.GetDefaultUserAgent();
            req.Headers.Set("Accept-Language", @"en-US,en;q=0.8");
            req.KeepAlive = true;
        }

        /// <summary>
        /// Url is overwritten on the config passed in, so the caller's object holds the results URL
        /// afterwards.
        /// </summary>
        public override ParseResult ParseUrl(ParseConfig parseConfig)
        {
            if (IsCorrectUrlFormat(parseConfig.Url))
            {
                string query = FindStringBetween(parseConfig.Url, "search_query=", "&");
                if (string.IsNullOrEmpty(query))
                {
                    // Falls back to the q parameter when search_query is missing or empty.
                    query = FindStringBetween(parseConfig.Url, "q=", "&");
                }
                parseConfig.Url = "https://www.youtube.com/results?search_query=" + query;
                return base.ParseUrl(parseConfig);
            }
            else
            {
                // Plain text becomes the query, so lofi beats is sent as
                // results?search_query=lofi+beats.
                parseConfig.Url = "https://www.youtube.com/results?search_query=" + HttpUtility.UrlEncode(parseConfig.Url);
                return base.ParseUrl(parseConfig);
            }
        }

        public override bool IsUrlSupported(string Url)
        {
            return base.IsUrlSupported(Url) && IsCorrectUrlFormat(Url);
        }

        private bool IsCorrectUrlFormat(string Url)
        {
            // The check is case-sensitive, so a URL with an upper-case host or path takes the
            // plain-text branch in ParseUrl and fails IsUrlSupported.
            return Url.Contains("youtube.com/") && Url.Contains("results?");
        }

        public override long GetBytesPerRequest(long fileSize, long length)
        {
            return m_YouTubeParser.GetBytesPerRequest(fileSize, length);
        }
    }
}
