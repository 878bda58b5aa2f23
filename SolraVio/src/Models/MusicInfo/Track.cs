/*
 * Holds a music-info track's fixed name, artist, album and duration, and on each read of
 * NativeTrack builds a new searcher-side track from them, carrying over only the artist's and
 * album's names.
 */
using System;

namespace SolraVio.Models.MusicInfo
{
    /// <summary>
    /// A track of the music-info service. Artist and album may be null.
    /// </summary>
    public class Track : NotifyingModel
    {
        private readonly string _name;
        private readonly Artist _artist;
        private readonly Album _album;
        private readonly TimeSpan _duration;

        public Track(string name, Artist artist, Album album, TimeSpan duration)
        {
            _name = name;
            _artist = artist;
            _album = album;
            _duration = duration;
        }

        public string Name
        {
            get { return _name; }
        }

        public Artist Artist
        {
            get { return _artist; }
        }

        public Album Album
        {
            get { return _album; }
        }

        public TimeSpan Duration
        {
            get { return _duration; }
        }

        /// <summary>
        /// The track as the content searchers take it; a new object on every get.
        /// </summary>
        public Interface.Track NativeTrack
        {
            get
            {
                // One artist object is shared by the track and its album, so both name the same
                // artist; with no artist both references stay null.
                var artist = _artist != null ? new Interface.Artist(_artist.Name) : null;
                // The int cast drops the fraction of a second, so 3 min 25.9 s gives a Duration of
                // 205.
                var track = new Interface.Track
                {
                    TrackName = _name,
                    RelatedArtist = artist,
                    Duration = (int)_duration.TotalSeconds
                };
                // Without an album, RelatedAlbum is left unset.
                if (_album != null)
                {
                    track.RelatedAlbum = new Interface.Album { AlbumName = _album.Name, RelatedArtist = artist };
                }
                return track;
            }
        }
    }
}
