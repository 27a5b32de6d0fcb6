namespace Parser.Parsers
{
    /// <summary>
    /// The VK video parser that VKWallParser is given; the wall parser calls none of its members.
    /// </summary>
    public class VKParser
    {
    }
}
