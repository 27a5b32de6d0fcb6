using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Parser.Parsers.Base;

namespace Parser.Parsers.YouTubeSearch
{
    /// <summary>
    /// Reads the videos of a search or playlist page from the data that the page embeds.
    /// </summary>
    public static class YouTubeSearchResultsReader
    {
        public static List<PlaylistVideo> MakePlaylist(string pageContent)
        {
            List<PlaylistVideo> videos = new List<PlaylistVideo>();
            int start = pageContent.IndexOf("ytInitialData");
            if (start == -1)
            {
                return videos;
            }
            start = pageContent.IndexOf('{', start);
            JObject data = JObject.Load(new JsonTextReader(new StringReader(pageContent.Substring(start))));

            // Search pages hold videoRenderer entries and playlist pages playlistVideoRenderer
            // entries, both in page order.
            foreach (JProperty renderer in data.Descendants().OfType<JProperty>().Where(p => p.Name == "videoRenderer" || p.Name == "playlistVideoRenderer"))
            {
                JToken video = renderer.Value;
                videos.Add(new PlaylistVideo(GetText(video["title"]), "https://www.youtube.com/watch?v=" + (string)video["videoId"],
                    GetText(video["lengthText"]), (string)video["thumbnail"]["thumbnails"].Last["url"],
                    GetText(video["ownerText"] ?? video["shortBylineText"])));
            }
            return videos;
        }

        /// <summary>
        /// YouTube's text objects hold either simpleText or runs of text.
        /// </summary>
        private static string GetText(JToken text)
        {
            if (text == null)
            {
                return "";
            }
            return (string)text["simpleText"] ?? string.Concat(text["runs"].Select(run => (string)run["text"]));
        }
    }
}
