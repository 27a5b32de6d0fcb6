using Configuration;

namespace Parser.Parsers.Base
{
    /// <summary>
    /// One parse request. Depth goes up by one for each nested parse and down by one for a
    /// restricted-content retry.
    /// </summary>
    public class ParseConfig
    {
        public ParseConfig(string url, GlobalConfiguration config, int depth)
        {
            Url = url;
            Config = config;
            Depth = depth;
        }

        public ParseConfig(string url, GlobalConfiguration config)
            : this(url, config, 0)
        {
        }

        public string Url { get; set; }

        public string PageContent { get; set; }

        public GlobalConfiguration Config { get; }

        public int Depth { get; set; }

        public ParseConfig Clone()
        {
            return new ParseConfig(Url, Config, Depth) { PageContent = PageContent };
        }
    }
}
