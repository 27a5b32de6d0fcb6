using AuthenticationManager;
using Configuration;
using Parser.Parsers;
using Parser.Parsers.Base;
using Xunit;

namespace Parser.Tests
{
    public class VKWallParserTests
    {
        [Fact]
        public void WallGivesEachVideoOnceInOrder()
        {
            VKWallParser parser = new VKWallParser(new AuthenticatorBase(), new VKParser());

            PlaylistParserResult result = (PlaylistParserResult)parser.ParseUrl(new ParseConfig("https://vk.com/wall-1", GlobalConfiguration.Instance));

            Assert.Equal("Band & friends", result.Title);
            Assert.Equal("https://sun.userapi.com/avatar.jpg?size=100&q=1", result.Image);
            // The count and the order together require each video to be listed once, in page
            // order.
            Assert.Equal(2, result.Videos.Count);
            Assert.Equal("https://vk.com/video-1_101", result.Videos[0].VideoUrl);
            Assert.Equal("Live & loud", result.Videos[0].Title);
            Assert.Equal("1:15", result.Videos[0].Duration);
            Assert.Equal("https://sun.userapi.com/v101.jpg", result.Videos[0].Image);
            Assert.Equal("https://vk.com/video-1_102", result.Videos[1].VideoUrl);
            Assert.Equal("Video 2", result.Videos[1].Title);
            // Durations stay strings. This one checks the hours form.
            Assert.Equal("1:02:05", result.Videos[1].Duration);
            Assert.Equal("https://sun.userapi.com/v102.jpg", result.Videos[1].Image);
        }
    }
}
