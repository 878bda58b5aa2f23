using System;
using System.Collections.Generic;

namespace SolraVio.Models.MusicInfo
{
    /// <summary>
    /// The one store of music-info models shared by the searcher, the loader and the playlists: an
    /// artist, album or track found twice is the same object. Names are matched ignoring case.
    /// An artist's Albums and UnrelatedTracks are added to under the store's lock, so their
    /// handlers must not wait for other threads.
    /// </summary>
    public class Storage
    {
        private readonly object _sync = new object();

        private readonly Dictionary<string, Artist> _artists =
            new Dictionary<string, Artist>(StringComparer.OrdinalIgnoreCase);

        private readonly Dictionary<string, Album> _albums =
            new Dictionary<string, Album>(StringComparer.OrdinalIgnoreCase);

        private readonly Dictionary<string, Track> _tracks =
            new Dictionary<string, Track>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Raised, on the thread that asked, when an artist is stored for the first time.
        /// </summary>
        public event EventHandler<Artist> ArtistAdded;

        /// <summary>
        /// Raised, on the thread that asked, when an album is stored for the first time.
        /// </summary>
        public event EventHandler<Album> AlbumAdded;

        /// <summary>
        /// The stored artist of this name, created when new; null for a blank name.
        /// </summary>
        public Artist GetArtist(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            Artist artist;
            lock (_sync)
            {
                if (_artists.TryGetValue(name, out artist))
                    return artist;
                artist = new Artist(name);
                _artists.Add(name, artist);
            }
            var handler = ArtistAdded;
            if (handler != null)
                handler(this, artist);
            return artist;
        }

        /// <summary>
        /// The stored album of this name and artist, created when new; null for a blank name.
        /// A new album is added to its artist's Albums.
        /// </summary>
        public Album GetAlbum(string name, Artist artist)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            string key = (artist != null ? artist.Name : string.Empty) + "\n" + name;
            Album album;
            lock (_sync)
            {
                if (_albums.TryGetValue(key, out album))
                    return album;
                album = new Album(name, artist);
                _albums.Add(key, album);
                if (artist != null)
                    artist.Albums.Add(album);
            }
            var handler = AlbumAdded;
            if (handler != null)
                handler(this, album);
            return album;
        }

        /// <summary>
        /// The stored track of this name, artist and album, created when new. A new track without
        /// an album is added to its artist's UnrelatedTracks.
        /// </summary>
        public Track GetTrack(string name, Artist artist, Album album, TimeSpan duration)
        {
            string key = (artist != null ? artist.Name : string.Empty) + "\n" +
                         (album != null ? album.Name : string.Empty) + "\n" + name;
            Track track;
            lock (_sync)
            {
                if (_tracks.TryGetValue(key, out track))
                    return track;
                track = new Track(name, artist, album, duration);
                _tracks.Add(key, track);
                if (album == null && artist != null)
                    artist.UnrelatedTracks.Add(track);
            }
            return track;
        }
    }
}
