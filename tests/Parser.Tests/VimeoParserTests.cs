using System.Linq;
using System.Net;
using AuthenticationManager;
using Configuration;
using Parser.Parsers;
using Parser.Parsers.Base;
using Xunit;

namespace Parser.Tests
{
    public class VimeoParserTests
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own parser.
        /// </summary>
        private VimeoParser m_Parser = new VimeoParser(new AuthenticatorBase());

        private VideoParseResult Parse(string url)
        {
            return (VideoParseResult)m_Parser.ParseUrl(new ParseConfig(url, GlobalConfiguration.Instance));
        }

        [Fact]
        public void VideoGivesProgressiveLinksFromItsConfig()
        {
            VideoParseResult result = Parse("https://vimeo.com/123456");

            Assert.Equal(AuthenticationNeededReason.None, result.Result);
            Assert.False(result.IsVevo);
            Assert.Equal("Sunset & sea", result.Title);
            // 95 seconds, given as an int.
            Assert.Equal(95, result.Duration);
            Assert.Equal("https://i.vimeocdn.com/video/1_640.jpg", result.Image);
            // Describe gives "url extension height audioBitrate". Progressive links are expected
            // lowest height first.
            Assert.Equal(new[] { "https://vod.vimeocdn.com/123456-360.mp4 mp4 360 128", "https://vod.vimeocdn.com/123456-720.mp4 mp4 720 128" },
                result.VideoLinks.Select(Describe));
        }

        [Fact]
        public void DashFallbackGivesVideoAndAudioLinks()
        {
            // In the expected links, audio bitrate -1 marks the video-only stream and height 0 the
            // audio-only one.
            VideoParseResult result = Parse("https://vimeo.com/333333");

            Assert.Equal("Waves", result.Title);
            Assert.Equal(30, result.Duration);
            Assert.Equal("https://i.vimeocdn.com/video/3_640.jpg", result.Image);
            // "../" in base_url climbs out of .../sep/video/, and the byte range is dropped.
            Assert.Equal(new[] { "https://skyfire.vimeocdn.com/1/333333/sep/v720/seg.m4s?r=1 mp4 720 -1", "https://skyfire.vimeocdn.com/1/333333/sep/a128/seg.m4s?r=2 m4a 0 128" },
                result.VideoLinks.Select(Describe));
        }

        [Fact]
        public void PrivateAndFailedPagesGiveNoLinks()
        {
            VideoParseResult privateVideo = Parse("https://vimeo.com/222222");
            Assert.Equal(AuthenticationNeededReason.PrivateAccount, privateVideo.Result);
            Assert.Null(privateVideo.VideoLinks);

            VideoParseResult missing = Parse("https://vimeo.com/999999");
            // A missing video reports None like a success, so only the null VideoLinks shows that
            // it failed.
            Assert.Equal(AuthenticationNeededReason.None, missing.Result);
            Assert.Null(missing.VideoLinks);

            // This WebException carries a message but no response, so the 403 must be recognised
            // from its text.
            ParseResult forbidden = m_Parser.HandleParseException(new WebException("The remote server returned an error: (403) Forbidden."), "https://vimeo.com/444444", "https://vimeo.com/444444");
            Assert.Equal(AuthenticationNeededReason.Forbidden, forbidden.Result);
        }

        [Fact]
        public void IdsKeepVimeoProApartAndNeedANumber()
        {
            // The "vp" prefix keeps vimeopro ids apart from vimeo.com ids with the same number.
            Assert.Equal("vp12345678", m_Parser.GetId("https://vimeopro.com/user/project/12345678"));
            // Digits in the query and the fragment are not taken as the id.
            Assert.Equal("12345678", m_Parser.GetId("https://vimeo.com/12345678?page=2017#t=123456"));
            Assert.True(m_Parser.IsUrlSupported("https://vimeo.com/channels/staffpicks"));
            // A named channel is accepted, while a user path ending in digits is not.
            Assert.False(m_Parser.IsUrlSupported("https://vimeo.com/user/2017"));
        }

        private static string Describe(VideoLink link)
        {
            return link.Url + " " + link.Format.Extension + " " + link.Format.Height + " " + link.Format.AudioBitrate;
        }
    }
}
