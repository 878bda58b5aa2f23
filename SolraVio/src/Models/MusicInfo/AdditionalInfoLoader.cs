using System;
using System.Collections.Generic;

namespace SolraVio.Models.MusicInfo
{
    /// <summary>
    /// Loads, on a background thread, what search results lack: an album's year, cover URL and
    /// full track list, an artist's cover URL, albums and tracks without an album. Each item is
    /// loaded once; what it brings goes into the shared storage.
    /// </summary>
    public class AdditionalInfoLoader
    {
        private readonly Storage _storage;
        private readonly MusicInfoClient _client = new MusicInfoClient();
        private readonly WorkQueue _queue = new WorkQueue();
        private readonly HashSet<object> _requested = new HashSet<object>();

        /// <summary>
        /// Raised on the loader's thread once the album's tracks are all in Tracks and IsFull is set.
        /// </summary>
        public event EventHandler<Album> AlbumProcessed;

        public AdditionalInfoLoader(Storage storage)
        {
            _storage = storage;
        }

        /// <summary>
        /// Queues the album's track list for loading, unless it is full or already asked for. An
        /// urgent request runs before the ones waiting, even when the album is already among them.
        /// </summary>
        public void Load(Album album, bool urgent = false)
        {
            if (album.IsFull || (!Request(album) && !urgent))
                return;
            _queue.Add(() =>
            {
                if (!album.IsFull)
                    LoadAlbum(album);
            }, urgent);
        }

        /// <summary>
        /// Queues the artist's cover URL, albums and tracks without an album for loading, once.
        /// </summary>
        public void Load(Artist artist)
        {
            if (Request(artist))
                _queue.Add(() => LoadArtist(artist), false);
        }

        private bool Request(object item)
        {
            lock (_requested)
                return _requested.Add(item);
        }

        private void LoadAlbum(Album album)
        {
            var info = _client.GetAlbum(album.Name, album.Artist != null ? album.Artist.Name : null);
            if (info == null)
                return;
            album.Year = (int)info["year"];
            album.CoverUrl = (string)info["cover"];
            foreach (var item in info["tracks"])
            {
                var track = MusicInfoClient.ToTrack(_storage, item);
                if (!album.Tracks.Contains(track))
                    album.Tracks.Add(track);
            }
            album.IsFull = true;

            var handler = AlbumProcessed;
            if (handler != null)
                handler(this, album);
        }

        private void LoadArtist(Artist artist)
        {
            var info = _client.GetArtist(artist.Name);
            if (info == null)
                return;
            artist.CoverUrl = (string)info["cover"];
            foreach (var item in info["albums"])
                MusicInfoClient.ToAlbum(_storage, item);
            foreach (var item in info["tracks"])
                MusicInfoClient.ToTrack(_storage, item);
        }
    }
}
