namespace Parser.Parsers.Base
{
    /// <summary>
    /// Audio-only links have height 0, video-only links audio bitrate -1.
    /// </summary>
    public class FormatInfo
    {
        public FormatInfo(string extension, int height, int audioBitrate, bool is3D, bool isLive)
        {
            Extension = extension;
            Height = height;
            AudioBitrate = audioBitrate;
        }

        public string Extension { get; }

        public int Height { get; }

        public int AudioBitrate { get; }
    }
}
