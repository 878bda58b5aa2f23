using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using NLog;
using SolraVio.Models.MusicInfo;

namespace SolraVio.Miscellaneous
{
    /// <summary>
    /// Suggests artists, albums and tracks from the music-info service for what is typed in the
    /// search box.
    /// </summary>
    public class LastfmSuggestor
    {
        public delegate void SuggestionsUpdatedHandler(object sender, string query, List<Interface.Common> suggestions);

        private const int ArtistCount = 3;
        private const int AlbumCount = 3;
        private const int TrackCount = 5;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly MusicInfoClient _client;
        private volatile string _lastQuery;

        /// <summary>
        /// Raised on a pool thread with a new list: artists first, then albums, then tracks (each
        /// with its artist). Only the answer to the latest request is raised.
        /// </summary>
        public event SuggestionsUpdatedHandler SuggestionsUpdated;

        /// <summary>
        /// A suggestor asking the service at the given base URL; null for the one in the
        /// program's settings.
        /// </summary>
        public LastfmSuggestor(string serviceUrl)
        {
            _client = new MusicInfoClient(serviceUrl);
        }

        /// <summary>
        /// Looks up suggestions for the text in the background; a blank text gives an empty list.
        /// </summary>
        public void GetSuggestions(string query)
        {
            query = query ?? string.Empty;
            _lastQuery = query;
            ThreadPool.QueueUserWorkItem(state =>
            {
                var suggestions = new List<Interface.Common>();
                try
                {
                    if (query.Trim().Length > 0)
                    {
                        suggestions.AddRange(Items("artist", query, ArtistCount)
                            .Select(item => new Interface.Artist((string)item["name"])));
                        suggestions.AddRange(Items("album", query, AlbumCount)
                            .Select(item => new Interface.Album { AlbumName = (string)item["name"], RelatedArtist = new Interface.Artist((string)item["artist"]) }));
                        suggestions.AddRange(Items("track", query, TrackCount)
                            .Select(item => new Interface.Track { TrackName = (string)item["name"], RelatedArtist = new Interface.Artist((string)item["artist"]), Duration = (int)item["duration"] }));
                    }
                }
                catch (Exception e)
                {
                    Logger.Warn(e, "Suggestions failed");
                    return;
                }
                var handler = SuggestionsUpdated;
                if (handler != null && query == _lastQuery)
                    handler(this, query, suggestions);
            });
        }

        private IEnumerable<JToken> Items(string type, string query, int count)
        {
            return _client.Search(type, query, 1, count)["items"];
        }
    }
}
