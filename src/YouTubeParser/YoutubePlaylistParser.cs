using System.Collections.Generic;
using System.Net;
using AuthenticationManager;
using Parser.Parsers.Base;
using Parser.Parsers.YouTubeSearch;

namespace Parser.Parsers.YouTubeParser
{
    /// <summary>
    /// Parses a YouTube playlist page into its videos.
    /// </summary>
    public class YoutubePlaylistParser : ParserBase
    {
        public YoutubePlaylistParser(AuthenticatorBase authenticator)
            : base(authenticator)
        {
        }

        /// <summary>
        /// Every address handed to this parser is treated as a playlist.
        /// </summary>
        public override bool IsPlaylist(string Url)
        {
            return true;
        }

        public override bool IsTitleSupported(string title)
        {
            return title.Contains(" - YouTube");
        }

        public override string FixTitle(string title)
        {
            // "Mix - YouTube" becomes "Mix".
            return title.Replace(" - YouTube", "");
        }

        public override string GetSource()
        {
            return "YouTube";
        }

        public override ParseResult EmptyParseResult()
        {
            return new PlaylistParserResult(null, "", GetSource(), "", AuthenticationNeededReason.None, "", true, "", false);
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            List<PlaylistVideo> videos = YouTubeSearchResultsReader.MakePlaylist(parseConfig.PageContent);
            // A page without videos gives EmptyParseResult with null Videos, not an empty
            // playlist.
            if (videos.Count > 0)
            {
                // If <title> is missing, FixTitle gets null and throws. ParseUrl turns that into
                // the empty result.
                string title = FixTitle(WebUtility.HtmlDecode(FindStringBetween(parseConfig.PageContent, "<title>", "</title>")));
                // The playlist's image and author come from its first video.
                return new PlaylistParserResult(videos, title, GetSource(), videos[0].Image, AuthenticationNeededReason.None, parseConfig.Url, true, videos[0].Author, false);
            }
            return EmptyParseResult();
        }
    }
}
