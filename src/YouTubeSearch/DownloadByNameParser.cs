/*
 * Turns a name into a single video by reading the search results page, taking the first video
 * listed and parsing its URL with the main YouTubeParser. A restricted page is retried through
 * ParseUrl on a clone whose depth is lowered by one, which leaves the caller's config unchanged.
 */
using System.Collections.Generic;
using AuthenticationManager;
using Parser.Parsers.Base;
using Parser.Parsers.YouTubeParser;

namespace Parser.Parsers.YouTubeSearch
{
    public class DownloadByNameParser : YouTubeSearchResultParserBase
    {
        public DownloadByNameParser(AuthenticatorBase authenticator, Parser.Parsers.YouTubeParser.YouTubeParser youTubeParser)
            : base(authenticator, youTubeParser)
        {
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            if (Parser.Parsers.YouTubeParser.YouTubeParser.CheckAndHandleRestrictedContent(parseConfig, Authenticator))
            {
                ParseConfig pConfig = parseConfig.Clone();
                pConfig.Depth--;
                return ParseUrl(pConfig);
            }

            List<PlaylistVideo> result = YouTubeSearchResultsReader.MakePlaylist(parseConfig.PageContent);
            if (result.Count > 0)
            {
                // Only the first hit is used, and this config carries the URL and Config but not
                // the current depth.
                return m_YouTubeParser.ParseUrl(new ParseConfig(result[0].VideoUrl, parseConfig.Config));
            }

            return EmptyParseResult();
        }

        public override ParseResult EmptyParseResult()
        {
            // Gives an empty video result rather than the playlist-shaped one from the base class,
            // matching the type a successful parse returns.
            return new VideoParseResult(null, null,
                null, GetSource(), "", 0, "", "",
                AuthenticationNeededReason.None, "", "", "");
        }

        public override ParserId GetParserId()
        {
            return ParserId.YouTubeByName;
        }

    }
}
