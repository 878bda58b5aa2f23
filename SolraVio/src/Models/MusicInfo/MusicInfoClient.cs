using System;
using System.Net;
using Newtonsoft.Json.Linq;
using SolraVio.Misc;

namespace SolraVio.Models.MusicInfo
{
    /// <summary>
    /// Talks to the music-info service; unless one is given, the base URL comes from the program's
    /// settings (ServiceUrls.MusicInfo, read at every request). Calls block; callers run them off
    /// the UI thread.
    /// </summary>
    public class MusicInfoClient
    {
        private readonly string _baseUrl;

        /// <summary>
        /// A client of the service at the given base URL; null for the one in the program's settings.
        /// </summary>
        public MusicInfoClient(string baseUrl = null)
        {
            _baseUrl = baseUrl;
        }

        /// <summary>
        /// One page of a search: an object with "total" (all matches) and "items". Type is
        /// "track", "album" or "artist"; a non-null artist or album name narrows the search to it.
        /// </summary>
        public JObject Search(string type, string text, int page, int limit, string artistName = null, string albumName = null)
        {
            string query = "search?type=" + type + "&q=" + Uri.EscapeDataString(text ?? string.Empty) +
                           "&page=" + page + "&limit=" + limit;
            if (artistName != null)
                query += "&artist=" + Uri.EscapeDataString(artistName);
            if (albumName != null)
                query += "&album=" + Uri.EscapeDataString(albumName);
            return Get(query);
        }

        /// <summary>
        /// The artist with its albums and its tracks without an album; null when the service does
        /// not know it.
        /// </summary>
        public JObject GetArtist(string artistName)
        {
            return Get("artist?name=" + Uri.EscapeDataString(artistName));
        }

        /// <summary>
        /// The album with its year, cover URL and tracks; null when the service does not know it.
        /// </summary>
        public JObject GetAlbum(string albumName, string artistName)
        {
            return Get("album?artist=" + Uri.EscapeDataString(artistName ?? string.Empty) +
                       "&name=" + Uri.EscapeDataString(albumName));
        }

        /// <summary>
        /// The URL of the album's cover image; null when the album is unknown or has no cover.
        /// </summary>
        public string GetAlbumCoverUrl(string albumName, string artistName)
        {
            var album = GetAlbum(albumName, artistName);
            return album == null ? null : (string)album["cover"];
        }

        /// <summary>
        /// Builds the stored track of a "track" item.
        /// </summary>
        internal static Track ToTrack(Storage storage, JToken item)
        {
            var artist = storage.GetArtist((string)item["artist"]);
            var album = storage.GetAlbum((string)item["album"], artist);
            return storage.GetTrack((string)item["name"], artist, album, TimeSpan.FromSeconds((int)item["duration"]));
        }

        /// <summary>
        /// Builds the stored album of an "album" item and takes its year and cover URL.
        /// </summary>
        internal static Album ToAlbum(Storage storage, JToken item)
        {
            var album = storage.GetAlbum((string)item["name"], storage.GetArtist((string)item["artist"]));
            album.Year = (int)item["year"];
            album.CoverUrl = (string)item["cover"];
            return album;
        }

        /// <summary>
        /// Builds the stored artist of an "artist" item and takes its cover URL.
        /// </summary>
        internal static Artist ToArtist(Storage storage, JToken item)
        {
            var artist = storage.GetArtist((string)item["name"]);
            artist.CoverUrl = (string)item["cover"];
            return artist;
        }

        private JObject Get(string pathAndQuery)
        {
            using (var client = new WebClient())
            {
                client.Encoding = System.Text.Encoding.UTF8;
                try
                {
                    return JObject.Parse(client.DownloadString((_baseUrl ?? ServiceUrls.MusicInfo) + pathAndQuery));
                }
                catch (WebException e)
                {
                    var response = e.Response as HttpWebResponse;
                    if (response != null && response.StatusCode == HttpStatusCode.NotFound)
                        return null;
                    throw;
                }
            }
        }
    }
}
