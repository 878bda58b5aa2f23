using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using SolraVio.Interface;
using SolraVio.Misc;

namespace SolraVio.Downloader.AudioExtractor
{
    /// <summary>
    /// Finds videos of a track on the video site (ServiceUrls.VideoSite) by its artist and name.
    /// Each video becomes a token with the watch-page Url, the duration in seconds and a Rank: the
    /// share of the title's words that are words of the artist and track name. Events come on a
    /// pool thread.
    /// </summary>
    public class FileFinder : TokenSearcher
    {
        private readonly object _contentProviderId;

        /// <summary>
        /// The site is always SourceSite.YOUTUBE: the video site is the only one searched.
        /// </summary>
        public FileFinder(SourceSite site, string contentProviderId)
        {
            _contentProviderId = contentProviderId;
        }

        protected override List<ITrackToken> FindTokens(Track track)
        {
            string query = (track.RelatedArtist != null ? track.RelatedArtist.ArtistName + " " : string.Empty) + track.TrackName;
            var queryWords = new HashSet<string>(Words(query));
            string json;
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
                json = client.DownloadString(ServiceUrls.VideoSite + "search?q=" + Uri.EscapeDataString(query));

            return JObject.Parse(json)["items"].Select(item =>
            {
                var titleWords = Words((string)item["title"]);
                return (ITrackToken)new TrackToken
                {
                    Url = ServiceUrls.VideoSite + "watch?v=" + Uri.EscapeDataString((string)item["id"]),
                    Duration = (long)item["duration"],
                    ContentProviderId = _contentProviderId,
                    Rank = titleWords.Length == 0 ? 0 : (double)titleWords.Count(queryWords.Contains) / titleWords.Length
                };
            }).ToList();
        }

        private static string[] Words(string text)
        {
            return Regex.Matches((text ?? string.Empty).ToLowerInvariant(), @"\w+").Cast<Match>().Select(m => m.Value).ToArray();
        }
    }
}
