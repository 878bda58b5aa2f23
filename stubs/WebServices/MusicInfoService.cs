// Stand-in for the music-info web service (a last.fm-like catalogue of artists, albums and
// tracks). It answers from Data/catalogue.json and the request:
//   GET search?type=track|album|artist&q=words&page=1&limit=10[&artist=name][&album=name]
//       -> { "total": n, "page": p, "items": [ ... ] }; every word of q must occur in the item's
//          name, artist or album; artist and album narrow the search to that artist or album.
//   GET artist?name=...            -> the artist with its albums and its tracks without an album
//   GET album?artist=...&name=...  -> the album with its tracks
// Items: artist { name, cover }, album { name, artist, year, cover }, track { name, artist,
// album, duration (seconds) }; cover is null or the absolute URL of an image of Data/covers,
// which the server serves under /files/covers/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace WebServices
{
    /// <summary>
    /// The music-info part of the stand-in server.
    /// </summary>
    public static class MusicInfoService
    {
        private static readonly Lazy<JArray> _artists = new Lazy<JArray>(() =>
            (JArray)JObject.Parse(File.ReadAllText(Path.Combine(Server.DataFolder, "catalogue.json")))["artists"]);

        public static void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath.Substring("/musicinfo/".Length);
            var query = context.Request.QueryString;
            string coverBase = "http://" + context.Request.Url.Authority + "/files/covers/";

            switch (path)
            {
                case "search":
                    Search(context, coverBase);
                    break;
                case "artist":
                    var artist = FindArtist(query["name"]);
                    if (artist == null)
                    {
                        Server.Status(context, 404);
                        return;
                    }
                    Server.Json(context, new
                    {
                        name = (string)artist["name"],
                        cover = Cover(coverBase, artist),
                        albums = artist["albums"].Select(a => AlbumItem(coverBase, artist, a)),
                        tracks = artist["tracks"].Select(t => TrackItem(artist, null, t))
                    });
                    break;
                case "album":
                    var owner = FindArtist(query["artist"]);
                    var album = owner == null ? null : owner["albums"].FirstOrDefault(a => Same(a["name"], query["name"]));
                    if (album == null)
                    {
                        Server.Status(context, 404);
                        return;
                    }
                    Server.Json(context, new
                    {
                        name = (string)album["name"],
                        artist = (string)owner["name"],
                        year = (int)album["year"],
                        cover = Cover(coverBase, album),
                        tracks = album["tracks"].Select(t => TrackItem(owner, album, t))
                    });
                    break;
                default:
                    Server.Status(context, 404);
                    break;
            }
        }

        private static void Search(HttpListenerContext context, string coverBase)
        {
            var query = context.Request.QueryString;
            string[] words = (query["q"] ?? string.Empty).ToLowerInvariant()
                .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(w => w.Any(char.IsLetterOrDigit)).ToArray();
            int page = Math.Max(1, ParseInt(query["page"], 1));
            int limit = Math.Max(1, ParseInt(query["limit"], 10));
            string inArtist = query["artist"];
            string inAlbum = query["album"];

            var artists = _artists.Value.Where(a => inArtist == null || Same(a["name"], inArtist)).ToList();
            var found = new List<Tuple<string, object>>();
            switch (query["type"])
            {
                case "artist":
                    if (inArtist == null && inAlbum == null)
                        found.AddRange(artists.Select(a => Tuple.Create((string)a["name"], (object)new { name = (string)a["name"], cover = Cover(coverBase, a) })));
                    break;
                case "album":
                    if (inAlbum == null)
                        found.AddRange(artists.SelectMany(a => a["albums"].Select(al =>
                            Tuple.Create(a["name"] + " " + al["name"], AlbumItem(coverBase, a, al)))));
                    break;
                case "track":
                    foreach (var a in artists)
                    {
                        foreach (var al in a["albums"].Where(al => inAlbum == null || Same(al["name"], inAlbum)))
                            found.AddRange(al["tracks"].Select(t => Tuple.Create(a["name"] + " " + al["name"] + " " + t[0], TrackItem(a, al, t))));
                        if (inAlbum == null)
                            found.AddRange(a["tracks"].Select(t => Tuple.Create(a["name"] + " " + t[0], TrackItem(a, null, t))));
                    }
                    break;
                default:
                    Server.Status(context, 400);
                    return;
            }

            var matching = found.Where(f => words.All(w => f.Item1.ToLowerInvariant().Contains(w))).ToList();
            Server.Json(context, new
            {
                total = matching.Count,
                page,
                items = matching.Skip((page - 1) * limit).Take(limit).Select(f => f.Item2)
            });
        }

        private static JToken FindArtist(string name)
        {
            return _artists.Value.FirstOrDefault(a => Same(a["name"], name));
        }

        private static object AlbumItem(string coverBase, JToken artist, JToken album)
        {
            return new { name = (string)album["name"], artist = (string)artist["name"], year = (int)album["year"], cover = Cover(coverBase, album) };
        }

        private static object TrackItem(JToken artist, JToken album, JToken track)
        {
            return new { name = (string)track[0], artist = (string)artist["name"], album = album == null ? null : (string)album["name"], duration = (int)track[1] };
        }

        private static string Cover(string coverBase, JToken item)
        {
            string file = (string)item["cover"];
            return file == null ? null : coverBase + file;
        }

        private static bool Same(JToken value, string text)
        {
            return string.Equals((string)value, text, StringComparison.OrdinalIgnoreCase);
        }

        private static int ParseInt(string text, int fallback)
        {
            int value;
            return int.TryParse(text, out value) ? value : fallback;
        }
    }
}
