using System.Collections.Generic;
using AuthenticationManager;

namespace Parser.Parsers.Base
{
    public class VideoParseResult : ParseResult
    {
        public VideoParseResult(string id, List<VideoLink> videoLinks, List<string> subtitles, string source, string title,
            int duration, string image, string description, AuthenticationNeededReason result, string url, string author,
            string authorImage)
            : base(source, title, image, result, url)
        {
            VideoLinks = videoLinks;
            // In seconds: Program formats it with SecondsToString, and the tests expect 95 and
            // 213.
            Duration = duration;
        }

        public VideoParseResult(string id, List<VideoLink> videoLinks, List<string> subtitles, string source, string title,
            int duration, string image, string description)
            : this(id, videoLinks, subtitles, source, title, duration, image, description, AuthenticationNeededReason.None, "", "", "")
        {
        }

        /// <summary>
        /// Null in empty results, even when Result is None.
        /// </summary>
        public List<VideoLink> VideoLinks { get; }

        public int Duration { get; }

        public bool IsVevo { get; set; }
    }
}
