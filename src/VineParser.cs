/*
 * Turns a vine.co/v/ post link into a single-video result, with one mp4 link, a description as
 * title, and a thumbnail. ParserContent first scrapes the fetched page. If no link is found there,
 * it replaces the page content with the post's JSON from the archive host and runs the same link
 * scraper over it, with archive-specific title and image readers. VineUserParser reuses this
 * class's ParseUrl for the post it finds in a user timeline.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Net;
using AuthenticationManager;
using Newtonsoft.Json;
using System.Collections.Generic;
using Configuration;
using Parser.Parsers.Base;

namespace Parser.Parsers
{
    public class VineParser : ParserBase
    {

        public VineParser(AuthenticatorBase authenticator)
            :base(authenticator)
        {
        }

        /// <summary>
        /// Base headers are applied first, and these browser-like values then override them.
        /// </summary>
        protected override void AddSourceSpecificHeaders(HttpWebRequest req) 
        {
            base.AddSourceSpecificHeaders(req);
            req.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
            req.UserAgent = AuthenticatorBase.GetDefaultUserAgent();
            req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            req.Headers.Set("Accept-Language", "en-US,en;q=0.8");
        }

        public override String GetId(String Url)
        {
            // The fragment and query are dropped, and one trailing slash is removed, so
            // ".../v/abc/?ref=x" still gives "abc".
            Url = Url.Split('#')[0].Split('?')[0];
            if (Url.EndsWith("/"))
            {
                Url = Url.Substring(0, Url.Length - 1);
            }
            return Url.Split('/').Last();
        }

        public override ParserId GetParserId() 
        {
            return ParserId.Vine;
        }
        
        /// <summary>
        /// The path check runs before the base check, so links without "vine.co/v/" are rejected
        /// without reaching it.
        /// </summary>
        public override Boolean IsUrlSupported(String Url) 
        {
            return Url.Contains("vine.co/v/") && base.IsUrlSupported(Url);
                
        }

        public override Boolean IsTitleSupported(String title) 
        {
             return title.Contains(" Vine");
        }

        public override String FixTitle(String title) 
        {
            return title;
        }

        /// <summary>
        /// The duration is fixed at 6 in both branches rather than read from the page. The archive
        /// branch overwrites PageContent. The archive id comes from GetId on the original post URL,
        /// so a query string or trailing slash does not end up in the archive path.
        /// </summary>
        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            List<VideoLink> links = ParseVideoLinks(parseConfig.PageContent);
            if (links.Count > 0)
            {
                return new VideoParseResult(null, links, null, GetSource(), FindDescription(parseConfig.PageContent), 6, FetchImage(parseConfig.PageContent), "", AuthenticationNeededReason.None, parseConfig.Url, "", "");
            }
            else
            {
                parseConfig.PageContent = RetrieveURL("https://archive.vine.co/posts/" + GetId(parseConfig.Url) + ".json");
                return new VideoParseResult(null, ParseVideoLinks(parseConfig.PageContent), null, GetSource(), ParseArchiveTitle(parseConfig.PageContent), 6, ParseArchiveImage(parseConfig.PageContent), "", AuthenticationNeededReason.None, parseConfig.Url, "", "");
            }
        }

        private string ParseArchiveImage(String pageContent)
        {
            Match m = Regex.Match(pageContent, @"""thumbnailUrl""\s*:\s*""(?<image>[^""]*)""");
            if (m.Success)
            {
                return m.Groups["image"].Value.Replace("\\/", "/");
            }
            return null;
        }

        /// <summary>
        /// The description is used when present and non-empty. Otherwise the username stands in as
        /// a title, and null is returned when neither key exists.
        /// </summary>
        private String ParseArchiveTitle(string pageContent)
        {
            Match m = Regex.Match(pageContent, @"""description""\s*:\s*""(?<title>[^""]+)""");
            if (m.Success)
            {
                return Utils.ParseJsonString(m.Groups["title"].Value.Replace("\\/", "/"));
            }
            m = Regex.Match(pageContent, @"""username""\s*:\s*""(?<title>[^""]+)""");
            if (m.Success)
            {
                return Utils.ParseJsonString(m.Groups["title"].Value.Replace("\\/", "/"));
            }
            return null;
        }

        /// <summary>
        /// Thumbnail sources are tried in order: any content attribute ending in ".mp4.jpg", then
        /// an image meta pointing at an ".mp4" path, then an http "thumbnailUrl" JSON value. When
        /// none match, "" is returned rather than null.
        /// </summary>
        private String FetchImage(string pageContent)
        {
            Match m = Regex.Match(pageContent, "content=\"(?<image>[^\"]*\\.mp4\\.jpg[^\"]*)\"");
            if (m.Success)
            {
                return m.Groups["image"].Value;
            }
            else
            {
                m = Regex.Match(pageContent, @"<meta[^>]*image[^>]*content=""(?<image>[^""]*\.mp4[^""]*)""");
                if (m.Success)
                {
                    return m.Groups["image"].Value;
                }
                else
                {
                    m = Regex.Match(pageContent, @"""thumbnailUrl""\s*:\s*""(?<image>http[^""]*)""");
                    if (m.Success)
                    {
                        return m.Groups["image"].Value;
                    }
                    else
                    {
                        return "";
                    }
                }
            }
        }

        /// <summary>
        /// The description paragraph is tried first, then the twitter description meta, then the
        /// page &lt;title&gt;. Each is HTML-decoded, and an empty result moves on to the next
        /// source.
        /// </summary>
        private String FindDescription(string pageContent)
        {
            string data = System.Web.HttpUtility.HtmlDecode(FindStringBetween(pageContent, "<p class=\"description\">", "</p>"));
            if (string.IsNullOrEmpty(data))
            {
                data = System.Web.HttpUtility.HtmlDecode(FindStringBetween(pageContent, "<meta property=\"twitter:description\" content=\"", "\""));
            }
            if (string.IsNullOrEmpty(data))
            {
                return System.Web.HttpUtility.HtmlDecode(FindStringBetween(pageContent, "<title>", "</title>"));
            }
            return data;
        }

        /// <summary>
        /// At most one link is returned. The sources are a content attribute ending in ".mp4", then
        /// a stream meta, then JSON objects pairing "videoUrl" with "rate" in either order, and
        /// last a bare "videoUrl". Every link is labeled mp4 at 360 with bitrate 128, whatever rate
        /// it came from.
        /// </summary>
        private List<VideoLink> ParseVideoLinks(string pageContent)
        {
            var m = Regex.Match(pageContent, @"content=""(?<link>[^""]*\.mp4)""");
            List<VideoLink> items = new List<VideoLink>();
            if (m.Success)
            {
                VideoLink item = new VideoLink(m.Groups["link"].Value, new FormatInfo("mp4", 360, 128, false, false));
                items.Add(item);
            }
            else
            {
                m = Regex.Match(pageContent, @"<meta[^>]*stream[^>]*content=""(?<link>[^""]*\.mp4[^""]*)""");
                if (m.Success)
                {
                    VideoLink item = new VideoLink(m.Groups["link"].Value, new FormatInfo("mp4", 360, 128, false, false));
                    items.Add(item);
                }
                else
                {
                    var rateFirstMatches = Regex.Matches(pageContent, @"\{[^\}]*""rate""\s*:\s*(?<rate>\d+)[^\}]*\,[^\}]*""videoUrl""\s*:\s*""(?<link>http[^""]*\.mp4[^""]*)""");
                    // Matches with "videoUrl" before "rate" come first in this sequence, so on
                    // equal rates the strict > below keeps one of those. For example, rates 1, 2,
                    // 2 keep the first link with rate 2.
                    var rateMatches = Regex.Matches(pageContent, @"\{[^\}]*""videoUrl""\s*:\s*""(?<link>http[^""]*\.mp4[^""]*)""[^\}]*\,[^\}]*""rate""\s*:\s*(?<rate>\d+)[^\d]").OfType<Match>().Concat(rateFirstMatches.OfType<Match>()).Where(a => a.Success);
                    int videoQuality = -1;
                    VideoLink bestQualityVideo = null;
                    foreach (Match match in rateMatches)
                    {
                        if (match.Success)
                        {
                            if (int.Parse(match.Groups["rate"].Value) > videoQuality)
                            {
                                videoQuality = int.Parse(match.Groups["rate"].Value);
                                bestQualityVideo = new VideoLink(match.Groups["link"].Value.Replace("\\/", "/"), new FormatInfo("mp4", 360, 128, false, false));
                            }
                        }
                    }
                    // A bare "videoUrl" is the fallback used only when no rate-paired object
                    // matched.
                    if (bestQualityVideo == null)
                    {
                        m = Regex.Match(pageContent, @"""videoUrl""\s*:\s*""(?<link>http[^""]*\.mp4[^""]*)""");
                        if (m.Success)
                        {
                            bestQualityVideo = new VideoLink(m.Groups["link"].Value.Replace("\\/", "/"), new FormatInfo("mp4", 360, 128, false, false));
                        }
                    }
                    if (bestQualityVideo != null)
                    {
                        items.Add(bestQualityVideo);
                    }
                }
            }
            return items;
        }
        
        public override string GetSource()
        {
            return "Vine";
        }

        public override ParseResult EmptyParseResult()
        {
            return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "");
        }
    }
}
