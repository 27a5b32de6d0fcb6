using System.Collections.Generic;
using AuthenticationManager;

namespace Parser.Parsers.Base
{
    public class PlaylistParserResult : ParseResult
    {
        public PlaylistParserResult(List<PlaylistVideo> videos, string title, string source, string image,
            AuthenticationNeededReason result, string url, bool isComplete, string author, bool isChannel)
            : base(source, title, image, result, url)
        {
            Videos = videos;
        }

        /// <summary>
        /// Null in EmptyParseResult, so callers check it before iterating.
        /// </summary>
        public List<PlaylistVideo> Videos { get; }
    }
}
