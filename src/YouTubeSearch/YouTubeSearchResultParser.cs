/*
 * Turns a YouTube search results page into a playlist result. An artist card on the page takes
 * priority: the first PL playlist id after it is sent to the playlist parser one depth deeper.
 * Otherwise every video read from the results becomes a playlist item, with the decoded search
 * text as the description and the first video's image and author used for the whole list.
 * Restricted pages are retried through ParseUrl on a clone with the depth lowered by one.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using AuthenticationManager;
using Configuration;
using Parser.Parsers.Base;
using Parser.Parsers.YouTubeParser;
using System.Web;

namespace Parser.Parsers.YouTubeSearch
{
    public class YouTubeSearchResultParser : YouTubeSearchResultParserBase
    {
        YoutubePlaylistParser m_YouTubePlaylistParser;

        public YouTubeSearchResultParser(AuthenticatorBase authenticator, Parser.Parsers.YouTubeParser.YouTubeParser youTubeParser, YoutubePlaylistParser youtubePlaylistParser) : base(authenticator, youTubeParser)
        {
            m_YouTubePlaylistParser = youtubePlaylistParser;
        }

        public override bool IsPlaylist(string Url)
        {
            return true;
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            if (Parser.Parsers.YouTubeParser.YouTubeParser.CheckAndHandleRestrictedContent(parseConfig, Authenticator))
            {
                ParseConfig pConfig = parseConfig.Clone();
                pConfig.Depth--;
                return ParseUrl(pConfig);
            }


            int artistCardIndex = parseConfig.PageContent.IndexOf("artistWatchCardRenderer");
            if (artistCardIndex > 0)
            {
                int index = parseConfig.PageContent.IndexOf("\"playlistId\":\"PL", artistCardIndex);
                if (index > 0)
                {
                    index += 14;
                    int indexEnd = parseConfig.PageContent.IndexOf("\"", index);
                    string playlistId = parseConfig.PageContent.Substring(index, indexEnd - index);
                    return m_YouTubePlaylistParser.ParseUrl(new ParseConfig("https://www.youtube.com/playlist?list=" + playlistId, parseConfig.Config, parseConfig.Depth + 1));
                }
            }

            List<PlaylistVideo> result = YouTubeSearchResultsReader.MakePlaylist(parseConfig.PageContent);
            if (result.Count > 0)
            {
                // ParseUrl in the base class rebuilds the URL with the query right after
                // ?search_query=, so this recovers the search text, for example lofi+beats decodes
                // to lofi beats.
                string description = HttpUtility.UrlDecode(FindStringBetween(parseConfig.Url, "?search_query=", "&"));
                return new PlaylistParserResult(result, description, 
                    GetSource(), result[0].Image, AuthenticationNeededReason.None, parseConfig.Url, true, result[0].Author, false);
            }

            return EmptyParseResult();
        }

        public override ParserId GetParserId()
        {
            return ParserId.YouTubeBySearch;
        }

        public override ParseResult EmptyParseResult()
        {
            return new PlaylistParserResult(null, "", GetSource(), "", AuthenticationNeededReason.None, "", true, "", false);
        }

    }
}
