using Parser.Parsers.Base;

namespace Parser.Parsers
{
    public static class DefaultParser
    {
        /// <summary>
        /// The text inside the page's first ld+json script element, null when there is none.
        /// </summary>
        public static string ExtractJsonDataObject(string pageContent)
        {
            return ParserBase.FindStringBetween(pageContent, "<script type=\"application/ld+json\">", "</script>");
        }
    }
}
