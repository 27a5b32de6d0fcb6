/*
 * Resolves Vimeo and Vimeo Pro page links into a video result with title, thumbnail, duration and
 * downloadable links. ParseUrl rewrites the incoming link to a canonical page and keeps a second
 * link as a fallback. It then hands off to the base parser, which calls back into ParserContent
 * with the fetched page. ParserContent finds a config document through FetchConfig and
 * ExtractApiUrl, which try several page markers, a review data page or an API lookup in turn. It
 * then reads links from that config, first by regex over progressive profiles and otherwise by
 * following DASH manifests. HandleParseException turns HTTP 403 failures into a Forbidden result,
 * which ParseUrl reads to skip its fallback attempt.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Net;
using AuthenticationManager;
using Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Parser.Parsers.Base;

namespace Parser.Parsers
{

    public class VimeoParser : ParserBase
    {

        public VimeoParser(AuthenticatorBase authenticator)
            : base(authenticator)
        {
        }

        /// <summary>
        /// Vimeo Pro links get a "vp" prefix so their ids stay apart from plain vimeo.com ids,
        /// which are the same digits without a prefix.
        /// </summary>
        public override string GetId(string url)
        {
            string id = ExtractVimeoId(url);

            if (url.ToLower().Contains("vimeopro.com/"))
            {
                return "vp" + id;
            }

            return id;
        }
        private string ExtractVimeoId(string url)
        {
            url = url.Split('#')[0];

            url = url.Split('?')[0];
            string[] split = url.Split('/');
            for (int i = split.Length - 1; i > 0; i--)
            {
                // The length check also keeps empty segments out, since IsNumber accepts an empty
                // string.
                if (split[i].Length > 5 && IsNumber(split[i])) return split[i];
            }
            if (url.Contains("channels/"))
            {
                return "channels/" + url.Split(new String[] { "channels/" }, StringSplitOptions.RemoveEmptyEntries)[1];
            }

            if (url.Contains("review/"))
            {
                return "review/" + url.Split(new String[] { "review/" }, StringSplitOptions.RemoveEmptyEntries)[1];
            }

            return "";
        }

        public override ParserId GetParserId()
        {
            return ParserId.Vimeo;
        }

        public override Boolean IsUrlSupported(String Url)
        {
            if (base.IsUrlSupported(Url))
            {
                // Must be able to get an id
                if (Url.ToLower().Contains("vimeopro.com/") || Url.ToLower().Contains("vimeo.com/"))
                {
                    return (ExtractVimeoId(Url) != "");
                }
            }

            return false;
        }

        /// <summary>
        /// This checks ASCII digits only, char by char, and returns true for an empty string.
        /// </summary>
        private Boolean IsNumber(string text)
        {
            foreach (char c in text)
            {
                if (c < '0' || c > '9')
                {
                    return false;
                }
            }
            return true;
        }


        public override String GetSource()
        {
            return "Vimeo";
        }

        /// <summary>
        /// Title matching and cleanup both rely on the " on Vimeo" suffix that FixTitle strips
        /// again when ExtractTitle falls back to the page &lt;title&gt;.
        /// </summary>
        public override Boolean IsTitleSupported(String title)
        {
            return title.Contains(" on Vimeo");
        }

        public override String FixTitle(String title)
        {
            return title.Replace(" on Vimeo", "");
        }

        public override ParseResult EmptyParseResult()
        {
            return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "");
        }

        private Boolean IsEmbeddedUrl(String pageContent)
        {
            return Regex.Match(pageContent, @"https?://player.vimeo.com/video/\d+").Success;
        }

        // The link that this parsing receives needs to be normalized so that the parser always parses the same data, regardless of page layout/authentification state, etc
        public override ParseResult ParseUrl(ParseConfig parseConfig)
        {
            String originalUrl = parseConfig.Url;
            // Some links are https://vimeo.com/10034961#at=1325151685 
            originalUrl = originalUrl.Split('#')[0];

            // The link may be provided as the embedded link only, then we must try that one
            string flashUrl = null;
            string url;
            if (!IsEmbeddedUrl(originalUrl) && !originalUrl.ToLower().Contains("vimeopro.com/") && !originalUrl.ToLower().Contains("/review/"))
            {
                url = "https://vimeo.com/" + ExtractVimeoId(originalUrl);
                flashUrl = originalUrl;
            }
            else
            {
                url = originalUrl;
                if (IsEmbeddedUrl(originalUrl))
                {
                    flashUrl = "https://vimeo.com/" + ExtractVimeoId(originalUrl);
                }
            }

            // parseConfig is changed in place, so the caller's config ends up holding whichever
            // URL was parsed last.
            parseConfig.Url = url;
            VideoParseResult parseResult = base.ParseUrl(parseConfig) as VideoParseResult;

            //Try to find link data with embedded link instead
            if (flashUrl != null && parseResult != null && parseResult.VideoLinks == null && parseResult.Result != AuthenticationNeededReason.Forbidden)
            {
                parseConfig.Url = flashUrl;
                return base.ParseUrl(parseConfig);
            }

            return parseResult;
        }

        /// <summary>
        /// The 403 is detected only by searching the exception message text. Other web errors and
        /// every non-web exception go to the base handler unchanged.
        /// </summary>
        public override ParseResult HandleParseException(Exception e, String url, String lastUrl)
        {
            if (e is WebException)
            {
                String errMsg = e.Message;
                if (errMsg != null && errMsg.Contains("403"))
                {
                    return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.Forbidden, url, "", "");
                }
            }
            return base.HandleParseException(e, url, lastUrl);
        }

        /// <summary>
        /// The lowercased JSON data block is checked for private or password-protected markers
        /// before anything is fetched. This returns PrivateAccount early and avoids the config
        /// request. Otherwise title and image come from the page, while links, duration and the
        /// fallback image come from the fetched config.
        /// </summary>
        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            String jsonData = DefaultParser.ExtractJsonDataObject(parseConfig.PageContent);
            if (!String.IsNullOrEmpty(jsonData))
            {
                jsonData = jsonData.ToLower();
                if (jsonData.Contains("private video on vimeo") || jsonData.Contains("this is a password protected album on vimeo"))
                {
                    return new VideoParseResult(null, null, null, GetSource(), "", 0, "", "", AuthenticationNeededReason.PrivateAccount, parseConfig.Url, "", "");
                }
            }

            String title = ExtractTitle(parseConfig.PageContent);
            String config = FetchConfig(parseConfig.PageContent, parseConfig.Url);
            String image = ExtractImage(parseConfig.PageContent, config);
            int duration = ExtractDuration(config);

            return new VideoParseResult(null, ExtractVideoLinks(config), null, GetSource(), title, duration, image, "", AuthenticationNeededReason.None, parseConfig.Url, "", "");
        }

        /// <summary>
        /// An embedded player page already carries its config inline, so it is returned as is. Any
        /// other page needs a second request to the URL that ExtractApiUrl finds. For Vimeo Pro,
        /// that request also gets a Vimeo Pro referer.
        /// </summary>
        private String FetchConfig(String pageContent, String url)
        {
            if (IsEmbeddedUrl(url))
            {
                return pageContent;
            }
            String realUrl = ExtractApiUrl(pageContent, url);
            return RetrieveConfig(realUrl, url.Contains("vimeopro.com/"));
        }

        /// <summary>
        /// The two regexes cover profile objects with "url" before "height" and with "height" after
        /// it. The second is tried only when the first finds nothing. Each match becomes an mp4
        /// link whose quality is the height, with a fixed audio bitrate of 128.
        /// </summary>
        private List<VideoLink> ExtractVideoLinks(string config)
        {
            var videoLinks = new List<VideoLink>();
            MatchCollection m = Regex.Matches(config, "\\{\"profile\"\\s*:[^\\}]*\"url\"\\s*:\\s*\"(?<url>[^\"]*)\"[^\\}]*\"height\"\\s*:\\s*(?<quality>\\d+)[^d]");
            if (m.Count == 0) m = Regex.Matches(config, "\\{\"profile\"\\s*:[^\\}]*\"height\"\\s*:\\s*(?<quality>\\d+)[^d][^\\}]*\"url\"\\s*:\\s*\"(?<url>[^\"]*)\"");

            foreach (Match match in m)
            {
                videoLinks.Add(new VideoLink(match.Groups["url"].Value, new FormatInfo("mp4", int.Parse(match.Groups["quality"].Value), 128, false, false)));
            }

            // With no progressive profiles, the config is treated as JSON, and every CDN under
            // request.files.dash.cdns is followed. Each CDN's manifest is fetched, and every video
            // and audio track in it becomes a separate link.
            if (m.Count == 0)
            {
                var json = JsonConvert.DeserializeObject(config) as JObject;
                var cdns = (JObject)json["request"]["files"]["dash"]["cdns"];
                foreach (var cdn in cdns)
                {
                    string dashUrl = cdn.Value["url"].ToString();
                    var dashResult = JsonConvert.DeserializeObject(RetrieveURL(dashUrl)) as JObject;
                    string baseUrl = dashResult["base_url"].ToString();

                    while (baseUrl.StartsWith("../"))
                    {
                        dashUrl = dashUrl.Substring(0, dashUrl.LastIndexOf('/'));
                        baseUrl = baseUrl.Substring(3);
                    }
                    dashUrl = dashUrl.Substring(0, dashUrl.LastIndexOf('/') + 1) + baseUrl;

                    var videoTrack = dashResult["video"] as JArray;
                    foreach (JObject track in videoTrack)
                    {
                        string trackBaseUrl = track["base_url"].ToString();
                        int height = int.Parse(track["height"].ToString());
                        // A track URL is the resolved base, plus the track's own base_url, plus
                        // its first segment's url. Any "&range=" suffix is cut off so the link is
                        // not limited to one byte range.
                        string url = dashUrl + trackBaseUrl + track["segments"][0]["url"].ToString();
                        url = url.Split(new String[] { "&range=" }, StringSplitOptions.RemoveEmptyEntries)[0];
                        // Video tracks carry height but no bitrate (-1). Audio tracks below carry
                        // bitrate in kbps (for example, 128000 / 1000 = 128) and height 0, so the
                        // two kinds can be told apart.
                        videoLinks.Add(new VideoLink(url, new FormatInfo("mp4", height, -1, false, false)));
                    }
                    var audioTrack = dashResult["audio"] as JArray;
                    foreach (JObject track in audioTrack)
                    {
                        string trackBaseUrl = track["base_url"].ToString();
                        int bitrate = int.Parse(track["bitrate"].ToString()) / 1000;
                        string url = dashUrl + trackBaseUrl + track["segments"][0]["url"].ToString();
                        url = url.Split(new String[] { "&range=" }, StringSplitOptions.RemoveEmptyEntries)[0];
                        videoLinks.Add(new VideoLink(url, new FormatInfo("m4a", 0, bitrate, false, false)));
                    }
                }
            }

            return videoLinks;
        }
        /// <summary>
        /// Config URL sources are tried in a fixed order, and the first hit wins. For Vimeo Pro,
        /// only the iframe player link counts, and "" is returned otherwise. Other pages try a
        /// data-config-url attribute, then a "config_url" or "configUrl" JSON key, then a review
        /// data page, then an API lookup for hash-style links, and finally the player config URL
        /// built from the id.
        /// </summary>
        private string ExtractApiUrl(String pageContent, String url)
        {
            if (url.Contains("vimeopro.com/"))
            {
                var embeddedMatch = Regex.Match(pageContent, @"<iframe\s+src=""(?<url>//player.vimeo.com/video/[^""]*)""[^>]*>");
                if (embeddedMatch.Success)
                {
                    // The iframe src is protocol-relative ("//player..."), so the scheme is added
                    // before it is fetched.
                    return "https:" + embeddedMatch.Groups["url"].Value;
                }
                else
                {
                    return "";
                }
            }

            String urlJSON = FindStringBetween(pageContent, "data-config-url=\"", "\"");
            if (urlJSON != null)
            {
                return WebUtility.HtmlDecode(urlJSON);
            }

            Match m = Regex.Match(pageContent, "\"config_url\"\\s*:\\s*\"(?<url>[^\"]*)\"");
            if (!m.Success)
            {
                m = Regex.Match(pageContent, "\"configUrl\"\\s*:\\s*\"(?<url>[^\"]*)\"");
            }
            if (m.Success)
            {
                return m.Groups["url"].Value.Replace("\\/", "/");
            }

            var reviewRegex = Regex.Match(url, @"/review/\d+/");
            if (reviewRegex.Success)
            {
                string reviewDataUrl = url.Replace("/review/", "/review/data/");
                string reviewData = RetrieveURL(reviewDataUrl);

                // The recursion ends because the rewritten URL has "data" after "/review/", so it
                // no longer matches the review pattern on the next pass.
                return ExtractApiUrl(reviewData, reviewDataUrl);
            }

            // Try the newest authentication scheme
            var vimeo = Regex.Match(url, @"https://vimeo.com/(?<id1>[0-9]+)/(?<id2>[0-9a-f]+)");
            if (vimeo.Success)
            {
                // We should always try to fetch this page, even if we're not logged in (though you get a better result if you are)
                String res = RetrieveURL("https://vimeo.com/_rv/viewer");
                String jwt = FindStringBetween(res, "\"jwt\":\"", "\"");

                return BuildApiUrl(jwt, vimeo.Groups["id1"].Value, vimeo.Groups["id2"].Value);
            }

            return "https://player.vimeo.com/config/" + ExtractVimeoId(url);

        }

        /// <summary>
        /// The id pair is sent to the videos API, asking only for embed_player_config_url, with the
        /// jwt as Authorization. Login cookies are attached only when the authenticator offers them
        /// and the global limit and the trial limit do not both apply. The result is null when the
        /// field is missing from the response.
        /// </summary>
        private string BuildApiUrl(string jwt, string id1, string id2)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create("https://api.vimeo.com/videos/" + id1 + ":" + id2 + "?fields=embed_player_config_url");
            AddSourceSpecificHeaders(req);
            req.Headers.Set("Authorization", "jwt " + jwt);
            if (m_Authenticator != null && m_Authenticator.AddCookieContainer())
            {
                if (!GlobalConfiguration.Instance.Limited || !m_Authenticator.IsLimitedInTrial())
                {
                    req.CookieContainer = m_Authenticator.GetCookieContainer();
                }
            }
            req.Referer = "http://vimeo.com";
            String configRes = GetResponse(req);
            Match urlMatch = Regex.Match(configRes, "\"embed_player_config_url\"\\s*:\\s*\"(?<url>[^\"]*)\"");
            if (urlMatch.Success)
            {
                return urlMatch.Groups["url"].ToString();
            }

            return null;
        }

        /// <summary>
        /// Thumbnail sources are tried in order: a "thumbnailUrl" attribute, then a "thumbnailUrl"
        /// JSON value with "\/" unescaped, then the first clip list item's img, and last the first
        /// http(s) URL inside the config's "thumbs" object.
        /// </summary>
        private String ExtractImage(String pageContent, String config)
        {
            String og = FindStringBetween(pageContent, "\"thumbnailUrl\" ", '>');
            if (!String.IsNullOrEmpty(og))
            {
                return FindStringBetween(og, "\"", '\"');
            }

            og = FindStringBetween(pageContent, "\"thumbnailUrl\":\"", '\"');
            if (!String.IsNullOrEmpty(og))
            {
                return og.Replace("\\/", "/");
            }

            // Clipcase
            string[] clipCaseData = pageContent.Split(new String[] { "<li id=\"clip_" }, StringSplitOptions.RemoveEmptyEntries);
            if (clipCaseData.Length > 1)
            {
                String clipCaseImg = FindStringBetween(clipCaseData[1], "img src=\"", "\"");
                if (clipCaseImg != null)
                {
                    return WebUtility.HtmlDecode(clipCaseImg);
                }
            }

            Match m = Regex.Match(config, @"\""thumbs\""\s*:\s*\{[^\}]*\""[^\""]*\"":\""(?<image>https?://[^\""]*)\""[^\}]*\}");
            if (m.Success)
            {
                return m.Groups["image"].Value;
            }

            // An empty image is returned when no thumbnail is found.
            return "";
        }

        /// <summary>
        /// The last "duration": occurrence is used, cut at the next ',' or '}', and reduced to
        /// digits. For example, ...,"duration":125} yields "125" and then 125. A parse failure or a
        /// missing key gives 0.
        /// </summary>
        private int ExtractDuration(String content)
        {
            String[] splitItems = content.Split(new String[] { "\"duration\":" }, StringSplitOptions.RemoveEmptyEntries);
            if (splitItems.Count() > 1)
            {
                string duration = splitItems.Last();
                duration = duration.Split(',')[0].Split('}')[0];
                int result;
                try
                {
                    result = Utils.ParseInt(Utils.RemoveAllButNumbers(duration));
                }
                catch (FormatException)
                {
                    result = 0;
                }
                return result;
            }
            return 0;
        }

        /// <summary>
        /// Base headers are applied first, and then these browser-like values replace any of the
        /// same fields.
        /// </summary>
        protected override void AddSourceSpecificHeaders(HttpWebRequest req)
        {
            base.AddSourceSpecificHeaders(req);
            req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            req.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
            req.UserAgent = AuthenticatorBase.GetDefaultUserAgent();
            req.Headers.Set("Accept-Language", "en-US,en;q=0.8");
            req.KeepAlive = true;
        }

        /// <summary>
        /// Cookies follow the same rule as BuildApiUrl. The referer is set only for Vimeo Pro
        /// configs, as chosen by FetchConfig.
        /// </summary>
        private String RetrieveConfig(String url, Boolean HasReferer)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            AddSourceSpecificHeaders(req);
            if (m_Authenticator != null && m_Authenticator.AddCookieContainer())
            {
                if (!GlobalConfiguration.Instance.Limited || !m_Authenticator.IsLimitedInTrial())
                {
                    req.CookieContainer = m_Authenticator.GetCookieContainer();
                }
            }
            if (HasReferer)
            {
                req.Referer = "https://www.vimeopro.com";
            }
            return GetResponse(req);
        }

        private String ExtractDataSignature(String content)
        {
            // Get the signature
            return content.Split(new String[] { "\"signature\":\"" }, StringSplitOptions.RemoveEmptyEntries)[1].Split('"')[0];
        }

        private string ExtractDataTimestamp(String content)
        {
            return content.Split(new String[] { "\"timestamp\":" }, StringSplitOptions.RemoveEmptyEntries)[1].Split(',')[0];
        }

        /// <summary>
        /// The og:title meta wins. A clip list page then uses the first clip's title attribute. The
        /// JSON "title" key is tried only on pages without a clip list. The last resort is the page
        /// &lt;title&gt; with the Vimeo suffix stripped.
        /// </summary>
        private String ExtractTitle(String content)
        {
            String[] splitItems = content.Split(new String[] { "\"og:title\" content=\"" }, StringSplitOptions.RemoveEmptyEntries);
            if (splitItems.Length > 1)
            {
                return WebUtility.HtmlDecode(splitItems[1].Split('\"')[0]);
            }
            String[] clipCaseData = content.Split(new String[] { "<li id=\"clip_" }, StringSplitOptions.RemoveEmptyEntries);
            if (clipCaseData.Length > 1)
            {
                String clipCaseTitle = FindStringBetween(clipCaseData[1], "title=\"", "\"");
                if (clipCaseTitle != null)
                {
                    return WebUtility.HtmlDecode(clipCaseTitle);
                }
            }
            else
            {
                var match = Regex.Match(content, @"""title""\s*:\s*""(?<title>[^""]*)""");
                if (match.Success)
                {
                    return Utils.ParseJsonString(match.Groups["title"].Value.Replace("\\/", "/"));
                }
            }
            return FixTitle(System.Web.HttpUtility.HtmlDecode(FindStringBetween(content, "<title>", "</title>")));
        }
    }
}
