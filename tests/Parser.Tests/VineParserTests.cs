using AuthenticationManager;
using Configuration;
using Parser.Parsers;
using Parser.Parsers.Base;
using Xunit;

namespace Parser.Tests
{
    public class VineParserTests
    {
        private VineParser m_VineParser;
        private VineUserParser m_VineUserParser;

        /// <summary>
        /// The user parser delegates to m_VineParser, and both share one authenticator.
        /// </summary>
        public VineParserTests()
        {
            AuthenticatorBase authenticator = new AuthenticatorBase();
            m_VineParser = new VineParser(authenticator);
            m_VineUserParser = new VineUserParser(m_VineParser, authenticator);
        }

        [Fact]
        public void PostGivesItsLinkAndDescription()
        {
            AssertCatJumps(m_VineParser.ParseUrl(new ParseConfig("https://vine.co/v/abc", GlobalConfiguration.Instance)));
        }

        [Fact]
        public void UserGivesTheFirstPostOfTheTimeline()
        {
            // The user page must resolve to the same post as /v/abc, so the same checks apply.
            AssertCatJumps(m_VineUserParser.ParseUrl(new ParseConfig("https://vine.co/u/9001", GlobalConfiguration.Instance)));
        }

        [Fact]
        public void PostWithoutLinksFallsBackToTheArchive()
        {
            VideoParseResult result = (VideoParseResult)m_VineParser.ParseUrl(new ParseConfig("https://vine.co/v/old", GlobalConfiguration.Instance));

            // The archive fallback still gives exactly one link.
            Assert.Equal("https://v.cdn.vine.co/r/videos/old.mp4", Assert.Single(result.VideoLinks).Url);
            // Checks that a non-ASCII title comes through intact.
            Assert.Equal("Café cat", result.Title);
            Assert.Equal("https://v.cdn.vine.co/r/thumbs/old.jpg", result.Image);
        }

        [Fact]
        public void TimelineWithoutPermalinkGivesEmptyResult()
        {
            VideoParseResult result = (VideoParseResult)m_VineUserParser.ParseUrl(new ParseConfig("https://vine.co/u/9002", GlobalConfiguration.Instance));

            Assert.Null(result.VideoLinks);
            // Source is still "Vine" when no post was found.
            Assert.Equal("Vine", result.Source);
        }

        private static void AssertCatJumps(ParseResult parseResult)
        {
            VideoParseResult result = (VideoParseResult)parseResult;
            VideoLink link = Assert.Single(result.VideoLinks);
            Assert.Equal("https://v.cdn.vine.co/r/videos/abc.mp4", link.Url);
            Assert.Equal(360, link.Format.Height);
            Assert.Equal("Cat jumps & lands", result.Title);
            Assert.Equal(6, result.Duration);
            // The image keeps its query string.
            Assert.Equal("https://v.cdn.vine.co/r/thumbs/abc.mp4.jpg?versionId=1", result.Image);
        }
    }
}
