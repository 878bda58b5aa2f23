// Stand-in for the video site the tracks are played from (its search, its watch pages and its
// media). It answers from Data/videos.json and the request:
//   GET search?q=words          -> { "items": [ { "id", "title", "duration" (seconds) } ] }; a video
//                                  is found when every word of q is a word of its title
//   GET watch?v=id              -> the watch page; it holds the stream info
//                                  <script>var streamInfo = {"id": ..., "streamUrl": ...};</script>
//                                  with a null streamUrl when the video has no media
//   GET media/id                -> the video's audio, a WAV file from Data/videos
//   GET complete/search?q=words -> the site's search completions: [ q, [ [ query, 0 ], ... ] ], up
//                                  to ten queries ("artist - title"): the titles of the videos found
//                                  for q without their bracketed parts, each once
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebServices
{
    /// <summary>
    /// The video-site part of the stand-in server.
    /// </summary>
    public static class VideoSiteService
    {
        private static readonly Lazy<JArray> _videos = new Lazy<JArray>(() =>
            (JArray)JObject.Parse(File.ReadAllText(Path.Combine(Server.DataFolder, "videos.json")))["videos"]);

        public static void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath.Substring("/video/".Length);
            var query = context.Request.QueryString;

            if (path == "search" || path == "complete/search")
            {
                var words = Words(query["q"]);
                var found = _videos.Value.Where(v => words.Length > 0 && words.All(Words((string)v["title"]).Contains));
                if (path == "search")
                {
                    Server.Json(context, new
                    {
                        items = found.Select(v => new { id = (string)v["id"], title = (string)v["title"], duration = (int)v["duration"] })
                    });
                }
                else
                {
                    var queries = found.Select(v => Regex.Replace((string)v["title"], @"\s*(\([^)]*\)|\[[^\]]*\])", string.Empty).Trim()).Distinct();
                    Server.Json(context, new object[] { query["q"], queries.Take(10).Select(t => new object[] { t, 0 }) });
                }
                return;
            }

            var video = _videos.Value.FirstOrDefault(v => (string)v["id"] ==
                (path == "watch" ? query["v"] : path.StartsWith("media/") ? Uri.UnescapeDataString(path.Substring(6)) : null));
            if (video == null)
            {
                Server.Status(context, 404);
                return;
            }

            if (path == "watch")
            {
                string streamUrl = video["media"].Type == JTokenType.Null
                    ? null
                    : "http://" + context.Request.Url.Authority + "/video/media/" + Uri.EscapeDataString((string)video["id"]);
                string info = JsonConvert.SerializeObject(new { id = (string)video["id"], streamUrl });
                Server.Text(context, "<html><head><title>" + WebUtility.HtmlEncode((string)video["title"]) +
                                     "</title></head><body><script>var streamInfo = " + info + ";</script></body></html>",
                            "text/html");
                return;
            }

            if (video["media"].Type == JTokenType.Null)
            {
                Server.Status(context, 410);
                return;
            }
            Server.Bytes(context, File.ReadAllBytes(Path.Combine(Server.DataFolder, "videos", (string)video["media"])), "audio/wav");
        }

        private static string[] Words(string text)
        {
            return Regex.Matches((text ?? string.Empty).ToLowerInvariant(), @"\w+").Cast<Match>().Select(m => m.Value).ToArray();
        }
    }
}
