namespace Parser.Parsers.Base
{
    public class PlaylistVideo
    {
        public PlaylistVideo(string title, string videoUrl, string duration, string image, string author)
        {
            Title = title;
            VideoUrl = videoUrl;
            Duration = duration;
            Image = image;
            Author = author;
        }

        public string Title { get; }

        public string VideoUrl { get; }

        /// <summary>
        /// Kept as display text such as "1:02:05", not as seconds.
        /// </summary>
        public string Duration { get; }

        public string Image { get; }

        public string Author { get; }
    }
}
