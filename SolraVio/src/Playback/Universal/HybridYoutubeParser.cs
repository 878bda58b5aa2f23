using System;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using SolraVio.Misc;

namespace SolraVio.Playback.Universal
{
    /// <summary>
    /// Turns a video-site watch page into the URL of the video's media, read from the stream info
    /// the page holds.
    /// </summary>
    public class HybridYoutubeParser
    {
        private static readonly Regex StreamInfoRegex = new Regex(@"var\s+streamInfo\s*=\s*(\{.*?\});", RegexOptions.Singleline);

        /// <summary>
        /// True for a page of the video site (ServiceUrls.VideoSite).
        /// </summary>
        public bool CanParse(string url)
        {
            return !string.IsNullOrEmpty(url) && !string.IsNullOrEmpty(ServiceUrls.VideoSite) &&
                   url.StartsWith(ServiceUrls.VideoSite, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Downloads the watch page and returns the media URL. Throws when the page cannot be had
        /// or the video has no media.
        /// </summary>
        public string GetMediaUrl(string pageUrl)
        {
            string page;
            using (var client = new WebClient())
                page = client.DownloadString(pageUrl);

            var match = StreamInfoRegex.Match(page);
            if (!match.Success)
                throw new InvalidOperationException("No stream info on " + pageUrl);

            var streamUrl = (string)JObject.Parse(match.Groups[1].Value)["streamUrl"];
            if (string.IsNullOrEmpty(streamUrl))
                throw new InvalidOperationException("The video at " + pageUrl + " is unavailable");
            return streamUrl;
        }
    }
}
