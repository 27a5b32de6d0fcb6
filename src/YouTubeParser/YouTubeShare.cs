/*
 * Resolves YouTube shared links by reading the share page's HTML for its shortlink href and
 * passing that link to the main YouTubeParser one depth level deeper. Title checks, title fixing
 * and the empty result all come from that same YouTubeParser, so a share URL gives results shaped
 * like a direct video parse.
 */
using System.Text.RegularExpressions;
using AuthenticationManager;
using Parser.Parsers.Base;

namespace Parser.Parsers.YouTubeParser
{
    public class YouTubeShare : ParserBase
    {
        private YouTubeParser m_YouTubeParser;

        public YouTubeShare(AuthenticatorBase authenticator, YouTubeParser youtubeParser)
            : base(authenticator)
        {
            m_YouTubeParser = youtubeParser;
        }

        public override string GetId(string Url)
        {
            // The share- prefix marks ids taken from the ci parameter of a shared link, read up to
            // the next ampersand.
            return "share-" + FindStringBetween(Url, "shared?ci=", '&');
        }

        public override bool IsUrlSupported(string Url)
        {
            // Both markers are tested on a lowercased copy, so letter case in the URL does not
            // matter, and the base check must pass as well.
            return base.IsUrlSupported(Url) && (Url.ToLower().Contains("youtube.com/") && Url.ToLower().Contains("shared?"));
        }

        public override ParserId GetParserId()
        {
            return ParserId.YouTube;
        }

        public override bool IsTitleSupported(string title)
        {
            return m_YouTubeParser.IsTitleSupported(title);
        }

        public override string FixTitle(string title)
        {
            return m_YouTubeParser.FixTitle(title);
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            // The pattern needs rel before href with only whitespace between them and a plain >
            // close, so a tag written with /> or with extra attributes is not matched and the
            // empty result is returned.
            Match match = Regex.Match(parseConfig.PageContent, @"<link\s*rel=""shortlink""\s*href=""(?<link>[^""]*)""\s*>");
            if (match.Success)
            {
                return m_YouTubeParser.ParseUrl(new ParseConfig(match.Groups["link"].Value, parseConfig.Config, parseConfig.Depth + 1));
            }

            return EmptyParseResult();
        }

        public override string GetSource()
        {
            return "YouTube";
        }

        public override ParseResult EmptyParseResult()
        {
            return m_YouTubeParser.EmptyParseResult();
        }
    }
}
