namespace Parser.Parsers.Base
{
    /// <summary>
    /// What GetParserId returns. Default is what a parser gets without an override.
    /// </summary>
    public enum ParserId
    {
        Default,
        Vimeo,
        Vine,
        VineUser,
        YouTube,
        YouTubeByName,
        YouTubeBySearch
    }
}
