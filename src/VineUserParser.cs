/*
 * Handles vine.co/u/ user links by reading the user's timeline from the Vine API and parsing one
 * post from it. ParseUrl rewrites the user link to the timeline endpoint before the base parser
 * fetches it. ParserContent then takes the first permalinkUrl in that JSON and delegates to the
 * shared VineParser, so the result is that post's video result rather than a user listing.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using AuthenticationManager;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    public class VineUserParser : ParserBase
    {
        /// <summary>
        /// The single-post parser that ParserContent delegates to once a post link is found.
        /// </summary>
        private VineParser m_VineParser;

        public VineUserParser(VineParser vineParser, AuthenticatorBase authenticator)
            :base(authenticator)
        {
            this.m_VineParser = vineParser;
        }

        public override ParserId GetParserId() 
        {
            return ParserId.VineUser;
        }

        public override String GetId(String Url)
        {
            Url = Url.Split('#')[0].Split('?')[0];
            if (Url.EndsWith("/"))
            {
                Url = Url.Substring(0, Url.Length - 1);
            }
            return Url.Split('/').Last();
        }
        
        public override Boolean IsUrlSupported(String Url) 
        {
            return Url.Contains("vine.co/u/") && base.IsUrlSupported(Url);
        }
        
        public override Boolean IsTitleSupported(String title)
        {
            return title.Contains(" Vine");
        }

        public override String FixTitle(String title)
        {
            return title;
        }

        /// <summary>
        /// The text after "vine.co/u/" up to "&amp;" is reduced to its digits and becomes the user
        /// id in the timeline API URL that the base parser fetches.
        /// </summary>
        public override ParseResult ParseUrl(ParseConfig parseConfig)
        {
            string userId = Utils.RemoveAllButNumbers(FindStringBetween(parseConfig.Url, "vine.co/u/", "&"));
            parseConfig.Url = "https://vine.co/api/timelines/users/" + userId;
            return base.ParseUrl(parseConfig);
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            Match m = Regex.Match(parseConfig.PageContent, @"""permalinkUrl""\s*:\s*""(?<vineLink>http[^""]*)""");
            if (m.Success)
            {
                // The nested call carries Depth + 1 and the same Config. When no permalink is
                // present, an empty Vine result is returned instead.
                return m_VineParser.ParseUrl(new ParseConfig(m.Groups["vineLink"].Value, parseConfig.Config, parseConfig.Depth + 1));
            }
            return EmptyParseResult();
        }

        public override string GetSource()
        {
            return "Vine";
        }

        public override ParseResult EmptyParseResult()
        {
            return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "");
        }
    }
}
