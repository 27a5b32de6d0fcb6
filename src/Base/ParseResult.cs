using AuthenticationManager;

namespace Parser.Parsers.Base
{
    /// <summary>
    /// What both result shapes hold: a single video (VideoParseResult) or a playlist
    /// (PlaylistParserResult).
    /// </summary>
    public abstract class ParseResult
    {
        protected ParseResult(string source, string title, string image, AuthenticationNeededReason result, string url)
        {
            Source = source;
            Title = title;
            Image = image;
            Result = result;
            Url = url;
        }

        public string Source { get; }

        public string Title { get; }

        public string Image { get; }

        public AuthenticationNeededReason Result { get; }

        public string Url { get; }
    }
}
