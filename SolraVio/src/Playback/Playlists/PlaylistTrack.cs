using System;
using System.ComponentModel;
using System.Drawing;
using SolraVio.LocalMusicStorage;

namespace SolraVio.Playback.Playlists
{
    /// <summary>
    /// A playlist entry: a music-info track or a local file. Its fields are read from the wrapped
    /// track, and a change of that track is passed on as a change of this one.
    /// </summary>
    public class PlaylistTrack : INotifyPropertyChanged
    {
        private readonly LocalTrack _localTrack;
        private readonly Models.MusicInfo.Track _musicInfoTrack;
        private Bitmap _albumCover;
        private Playlist _playlist;

        public PlaylistTrack(LocalTrack localTrack)
        {
            if (localTrack == null)
                throw new ArgumentNullException("localTrack");

            _localTrack = localTrack;
            _localTrack.PropertyChanged += OnSourcePropertyChanged;
        }

        public PlaylistTrack(Models.MusicInfo.Track track)
        {
            if (track == null)
                throw new ArgumentNullException("track");

            _musicInfoTrack = track;
            _musicInfoTrack.PropertyChanged += OnSourcePropertyChanged;
            if (track.Album != null)
            {
                _albumCover = track.Album.Cover;
                track.Album.PropertyChanged += OnSourcePropertyChanged;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get { return _localTrack != null ? _localTrack.Name : _musicInfoTrack.Name; }
        }

        /// <summary>
        /// Null when unknown.
        /// </summary>
        public string ArtistName
        {
            get
            {
                if (_localTrack != null)
                    return _localTrack.ArtistName;
                return _musicInfoTrack.Artist != null ? _musicInfoTrack.Artist.Name : null;
            }
        }

        /// <summary>
        /// Null when unknown.
        /// </summary>
        public string AlbumName
        {
            get
            {
                if (_localTrack != null)
                    return _localTrack.AlbumName;
                return _musicInfoTrack.Album != null ? _musicInfoTrack.Album.Name : null;
            }
        }

        /// <summary>
        /// 0 when unknown, and always for a local file.
        /// </summary>
        public int AlbumYear
        {
            get
            {
                if (_musicInfoTrack != null && _musicInfoTrack.Album != null)
                    return _musicInfoTrack.Album.Year;
                return 0;
            }
        }

        /// <summary>
        /// The album's cover when it has one, or what the cover validator found; null when unknown.
        /// </summary>
        public Bitmap AlbumCover
        {
            get { return _albumCover; }
            set
            {
                if (_albumCover != value)
                {
                    _albumCover = value;
                    OnPropertyChanged("AlbumCover");
                }
            }
        }

        public TimeSpan Duration
        {
            get { return _localTrack != null ? _localTrack.Duration : _musicInfoTrack.Duration; }
        }

        /// <summary>
        /// The playlist holding this track; null when it is in none. Playlist.Tracks sets it.
        /// </summary>
        public Playlist Playlist
        {
            get { return _playlist; }
            internal set
            {
                if (_playlist != value)
                {
                    _playlist = value;
                    OnPropertyChanged("Playlist");
                }
            }
        }

        /// <summary>
        /// Null for a music-info track.
        /// </summary>
        public LocalTrack LocalTrack
        {
            get { return _localTrack; }
        }

        /// <summary>
        /// Null for a local file.
        /// </summary>
        public Models.MusicInfo.Track MusicInfoTrack
        {
            get { return _musicInfoTrack; }
        }

        private void OnSourcePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (sender is Models.MusicInfo.Album && args.PropertyName == "Cover")
            {
                var cover = ((Models.MusicInfo.Album)sender).Cover;
                if (cover != null)
                    AlbumCover = cover;
                return;
            }
            OnPropertyChanged(args.PropertyName);
        }

        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
