namespace Parser.Parsers.Base
{
    /// <summary>
    /// A URL with its FormatInfo. Callers read Extension, Height and AudioBitrate from it.
    /// </summary>
    public class VideoLink
    {
        public VideoLink(string url, FormatInfo format)
        {
            Url = url;
            Format = format;
        }

        public string Url { get; }

        public FormatInfo Format { get; }
    }
}
