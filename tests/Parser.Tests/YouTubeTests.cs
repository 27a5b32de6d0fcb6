/*
 * Tests three YouTube parsers, for share links, plain song names and search result pages, which
 * are built around one shared authenticator and one YouTubeParser. Each test parses a fixed input
 * wrapped in a ParseConfig with the global configuration, then casts the result to a video or
 * playlist result and checks its fields. The restricted-mode test also reads the authenticator's
 * cookie container after parsing, so the shared authenticator is the state the tests observe.
 * xUnit creates a new class instance for each test, so these fields start fresh every time.
 */
using System;
using System.Linq;
using AuthenticationManager;
using Configuration;
using Parser.Parsers.Base;
using Parser.Parsers.YouTubeParser;
using Parser.Parsers.YouTubeSearch;
using Xunit;

namespace Parser.Tests
{
    public class YouTubeTests
    {
        /// <summary>
        /// The same authenticator is handed to every parser, so a cookie set while one of them
        /// parses can be read back from it afterwards.
        /// </summary>
        private AuthenticatorBase m_Authenticator = new AuthenticatorBase();
        private YouTubeShare m_Share;
        private DownloadByNameParser m_ByName;
        private YouTubeSearchResultParser m_Search;

        public YouTubeTests()
        {
            // This one YouTubeParser instance is passed to all three parsers built below.
            YouTubeParser youTubeParser = new YouTubeParser(m_Authenticator);
            m_Share = new YouTubeShare(m_Authenticator, youTubeParser);
            m_ByName = new DownloadByNameParser(m_Authenticator, youTubeParser);
            m_Search = new YouTubeSearchResultParser(m_Authenticator, youTubeParser, new YoutubePlaylistParser(m_Authenticator));
        }

        [Fact]
        public void ShareGivesTheVideoOfItsShortlink()
        {
            AssertSong(m_Share.ParseUrl(new ParseConfig("https://www.youtube.com/shared?ci=share1", GlobalConfiguration.Instance)));
        }

        [Fact]
        public void NameGivesTheFirstSearchResult()
        {
            AssertSong(m_ByName.ParseUrl(new ParseConfig("Some song", GlobalConfiguration.Instance)));
        }

        [Fact]
        public void SearchGivesAPlaylistOfTheResults()
        {
            PlaylistParserResult result = Search("https://www.youtube.com/results?search_query=Some+song");

            Assert.Equal("Some song", result.Title);
            Assert.Equal("https://i.ytimg.com/vi/vid1/hq2.jpg", result.Image);
            // Each video is flattened to title|url|duration|author, so one comparison checks order
            // and all four fields; durations stay text, such as 1:02:05 for a video longer than an
            // hour.
            Assert.Equal(new[] { "Song|https://www.youtube.com/watch?v=vid1|3:33|Band", "Song (live)|https://www.youtube.com/watch?v=vid2|1:02:05|Fan" },
                result.Videos.Select(v => v.Title + "|" + v.VideoUrl + "|" + v.Duration + "|" + v.Author));
        }

        [Fact]
        public void ArtistCardHandsOverToThePlaylist()
        {
            PlaylistParserResult result = Search("https://www.youtube.com/results?search_query=Band");

            Assert.Equal("Band - Topic", result.Title);
            Assert.Equal("https://i.ytimg.com/vi/vid3/hq1.jpg", result.Image);
            // Assert.Single fails unless exactly one video is present, and returns that video.
            PlaylistVideo video = Assert.Single(result.Videos);
            Assert.Equal("https://www.youtube.com/watch?v=vid3", video.VideoUrl);
            Assert.Equal("Band - Topic", video.Author);
        }

        [Fact]
        public void RestrictedModeSetsThePrefCookieAndStillGivesResults()
        {
            PlaylistParserResult result = Search("https://www.youtube.com/results?search_query=Restricted");

            // The PREF cookie is looked up for the youtube.com root, where the search parser must
            // have stored it.
            Assert.Equal("f2=8000000", m_Authenticator.GetCookieContainer().GetCookies(new Uri("https://www.youtube.com/"))["PREF"].Value);
            Assert.Equal("https://www.youtube.com/watch?v=vid4", Assert.Single(result.Videos).VideoUrl);
        }

        [Fact]
        public void PagesWithoutResultsGiveEmptyResults()
        {
            // A page without results gives a null list, not an empty one, for each of the three
            // parsers.
            Assert.Null(Search("https://www.youtube.com/results?search_query=Nothing").Videos);
            Assert.Null(((VideoParseResult)m_ByName.ParseUrl(new ParseConfig("Nothing", GlobalConfiguration.Instance))).VideoLinks);
            Assert.Null(((VideoParseResult)m_Share.ParseUrl(new ParseConfig("https://www.youtube.com/shared?ci=none", GlobalConfiguration.Instance))).VideoLinks);
        }

        private PlaylistParserResult Search(string url)
        {
            return (PlaylistParserResult)m_Search.ParseUrl(new ParseConfig(url, GlobalConfiguration.Instance));
        }

        private static void AssertSong(ParseResult parseResult)
        {
            // The cast throws if the parser returned any other kind of ParseResult.
            VideoParseResult result = (VideoParseResult)parseResult;
            Assert.Equal(AuthenticationNeededReason.None, result.Result);
            Assert.Equal("Song", result.Title);
            // 213 seconds is 3:33, the duration the search results show for the same video.
            Assert.Equal(213, result.Duration);
            Assert.Equal("https://i.ytimg.com/vi/vid1/hqdefault.jpg", result.Image);
            // The entry behind a signature cipher has no plain url and is left out.
            Assert.Equal(new[] { "itag=18 mp4 360 128", "itag=137 mp4 1080 -1", "itag=140 mp4 0 130" },
                result.VideoLinks.Select(l => l.Url.Split('?')[1] + " " + l.Format.Extension + " " + l.Format.Height + " " + l.Format.AudioBitrate));
        }
    }
}
