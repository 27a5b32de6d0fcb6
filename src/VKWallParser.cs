/*
 * Turns the HTML of a VK wall or video page into a playlist of video entries. ParserContent scans
 * the page for links whose path starts with /video and drops repeats and videos- listing links.
 * For each kept link it calls the Get helpers, which search forward from that link's position for
 * the next title, duration and thumbnail markup. The page title and avatar image become the
 * playlist's name and picture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Parser.Parsers.Base;
using System.Web;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using AuthenticationManager;

namespace Parser.Parsers
{
    public class VKWallParser : ParserBase
    {
        private VKParser vkParser;

        public VKWallParser(AuthenticatorBase authenticator, VKParser parser)
            : base(authenticator)
        {
            this.vkParser = parser;
        }

        public override bool IsTitleSupported(string title)
        {
            return false;
        }

        public override string FixTitle(string title)
        {
            return title;
        }

        /// <summary>
        /// Every supported URL is treated as a playlist, and IsTitleSupported rejects all titles.
        /// </summary>
        public override bool IsPlaylist(string Url)
        {
            return true;
        }

        public override bool IsUrlSupported(string Url)
        {
            // Plain substring checks, so the host may appear anywhere in the URL.
            return Url.Contains("vk.com/wall") || Url.Contains("vk.com/id") || Url.Contains("vk.com/videos-");
        }

        protected override void AddSourceSpecificHeaders(System.Net.HttpWebRequest req)
        {
            base.AddSourceSpecificHeaders(req);
            // Responses are decompressed here so the regex and IndexOf scans in ParserContent work
            // on plain text.
            req.AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate;
            req.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
            req.UserAgent = AuthenticatorBase.GetDefaultUserAgent();
            req.Headers.Set("Accept-Language", "en-US,en;q=0.8");
            req.KeepAlive = true;
        }

        protected override ParseResult ParserContent(ParseConfig parseConfig)
        {
            MatchCollection matches = Regex.Matches(parseConfig.PageContent, "href=\"(?<link>\\/video[^\"]+)\"");
            List<PlaylistVideo> list = new List<PlaylistVideo>();
            List<string> alreadyAdded = new List<string>();
            int idx = 0;
            foreach (Match m in matches)
            {
                string link = "https://vk.com" + m.Groups["link"].Value;
                // Listing links also begin with /video and are skipped, and a repeated link keeps
                // only its first occurrence.
                if (alreadyAdded.Contains(link) || link.StartsWith("https://vk.com/videos-"))
                    continue;

                // Counts only kept videos, so fallback names like "Video 3" have no gaps.
                ++idx;
                alreadyAdded.Add(link);
                // Each helper takes the first matching markup after this link, which can belong to
                // a later video if this one has none.
                string title = GetVideoName(parseConfig, m.Index, idx);
                string duration = GetVideoDuration(parseConfig, m.Index);
                string image = GetVideoImage(parseConfig, m.Index);
                list.Add(new PlaylistVideo(title, link, duration, image, ""));
            }

            return new PlaylistParserResult(list, GetTitle(parseConfig.PageContent), GetSource(), GetSubchannelImage(parseConfig.PageContent), AuthenticationNeededReason.NoAuth, parseConfig.Url, true, "", false);
        }

        private string GetVideoImage(ParseConfig parseConfig, int position)
        {
            int st = parseConfig.PageContent.IndexOf("background-image: url(", position);
            if (st > -1)
            {
                st += "background-image: url(".Length;
                int en = parseConfig.PageContent.IndexOf(")", st);
                // The url(...) contents are HTML-decoded, then surrounding quotes are trimmed.
                return System.Net.WebUtility.HtmlDecode(parseConfig.PageContent.Substring(st, en - st)).Trim('"', '\'');
            }
            return null;
        }

        private string GetVideoDuration(ParseConfig parseConfig, int position)
        {
            int st = parseConfig.PageContent.IndexOf("data-duration=\"", position);
            if (st > -1)
            {
                st += "data-duration=\"".Length;
                int en = parseConfig.PageContent.IndexOf("\"", st);
                int s;
                // data-duration="125" is passed to Utils.SecondsToString as 125; non-numeric text
                // yields an empty string.
                if (Int32.TryParse(System.Net.WebUtility.HtmlDecode(parseConfig.PageContent.Substring(st, en - st)), out s))
                    return Utils.SecondsToString(s);
                else
                    return "";
            }
            return "";
        }

        private string GetVideoName(ParseConfig parseConfig, int position, int videoNumber)
        {
            int st = parseConfig.PageContent.IndexOf("post_video_title", position);
            if (st == -1)
                st = parseConfig.PageContent.IndexOf("video_item_title", position);
            if (st > -1)
            {
                // The name is the text from the first > after the marker up to the next <.
                st = parseConfig.PageContent.IndexOf(">", st);
                int en = parseConfig.PageContent.IndexOf("<", st);
                return System.Net.WebUtility.HtmlDecode(parseConfig.PageContent.Substring(st + 1, en - st - 1));
            }

            return "Video " + videoNumber.ToString();
        }

        private string GetSubchannelImage(string PageContent)
        {
            // The class attribute must come before src inside the img tag for this to match.
            Match m = Regex.Match(PageContent, "<img[^>]*class=\"[^\"]*page_avatar_img[^\"]*\"[^>]*src=\"(?<image>[^\"]*)\"");
            if (m.Success)
            {
                return System.Net.WebUtility.HtmlDecode(m.Groups["image"].Value);
            }
            return null;
        }
        
        private string GetTitle(string PageContent)
        {
            string name = ParserBase.FindStringBetween(PageContent, "<title>", "</title>");
            // A missing or empty title element falls back to "VK wall".
            if (String.IsNullOrEmpty(name))
                return "VK wall";

            return System.Net.WebUtility.HtmlDecode(name);
        }

        public override string GetSource()
        {
            return "VK";
        }

        public override ParseResult EmptyParseResult()
        {
            // Uses a null video list and empty strings for title, image and URL.
            return new PlaylistParserResult(null, "", GetSource(), "", AuthenticationNeededReason.NoAuth, "", true, "", false);
        }
    }
}
