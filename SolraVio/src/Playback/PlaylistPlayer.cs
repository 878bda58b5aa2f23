using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using SolraVio.Interface;
using SolraVio.Playback.Playlists;
using SolraVio.Tools;

namespace SolraVio.Playback
{
    /// <summary>
    /// Plays the tracks of a playlist, one after another, on the track player. Next and Previous
    /// follow the playlist order, or with IsShuffle a random order that visits every track once;
    /// passing the end or the start without looping raises PlaylistFinished. When a track plays to
    /// its end, IsRepeat plays it again, otherwise the next one plays. The track player's end and
    /// errors are handled on the UI thread; property changes may come on any thread.
    /// </summary>
    public class PlaylistPlayer : INotifyPropertyChanged
    {
        public delegate void PlaylistFinishedHandler(object sender, bool isDirectionForward);

        private readonly Random _random = new Random();
        private Playlist _playlist;
        private ITrackPlayer _trackPlayer;
        private PlaylistTrack _currentTrack;
        private PlaylistTrack _loadedTrack;
        private List<PlaylistTrack> _shuffleOrder;
        private bool _isPlayed;
        private bool _isShuffle;
        private bool _isRepeat;
        private double _volume = 1;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when the track player cannot play the current track.
        /// </summary>
        public event EventHandler<ErrorEventArgs> TrackPlayerErrorOccurred;

        /// <summary>
        /// Raised when Next passes the end (true) or Previous the start (false) without looping.
        /// </summary>
        public event PlaylistFinishedHandler PlaylistFinished;

        #region Public properties

        /// <summary>
        /// The tracks Next and Previous step through; may be null. The current track keeps
        /// playing when it changes.
        /// </summary>
        public Playlist Playlist
        {
            get { return _playlist; }
            set
            {
                if (_playlist == value)
                    return;
                if (_playlist != null)
                    _playlist.Tracks.CollectionChanged -= OnTracksChanged;
                _playlist = value;
                if (_playlist != null)
                    _playlist.Tracks.CollectionChanged += OnTracksChanged;
                _shuffleOrder = null;
                OnPropertyChanged("Playlist");
            }
        }

        public ITrackPlayer TrackPlayer
        {
            get { return _trackPlayer; }
            set
            {
                if (_trackPlayer == value)
                    return;
                if (_trackPlayer != null)
                {
                    _trackPlayer.PropertyChanged -= OnTrackPlayerPropertyChanged;
                    _trackPlayer.Finished -= OnTrackFinished;
                    _trackPlayer.ErrorOccurred -= OnTrackPlayerError;
                    _trackPlayer.Stop();
                }
                _trackPlayer = value;
                _loadedTrack = null;
                if (_trackPlayer != null)
                {
                    _trackPlayer.PropertyChanged += OnTrackPlayerPropertyChanged;
                    _trackPlayer.Finished += OnTrackFinished;
                    _trackPlayer.ErrorOccurred += OnTrackPlayerError;
                    _trackPlayer.Volume = _volume;
                }
                OnPropertyChanged("TrackPlayer");
            }
        }

        public PlaylistTrack CurrentTrack
        {
            get { return _currentTrack; }
            private set
            {
                if (_currentTrack != value)
                {
                    _currentTrack = value;
                    OnPropertyChanged("CurrentTrack");
                }
            }
        }

        /// <summary>
        /// True from Play, or from a version change that plays the paused track, until Pause or Reset.
        /// </summary>
        public bool IsPlayed
        {
            get { return _isPlayed; }
            private set
            {
                if (_isPlayed != value)
                {
                    _isPlayed = value;
                    OnPropertyChanged("IsPlayed");
                }
            }
        }

        public bool IsShuffle
        {
            get { return _isShuffle; }
            set
            {
                if (_isShuffle != value)
                {
                    _isShuffle = value;
                    _shuffleOrder = null;
                    OnPropertyChanged("IsShuffle");
                }
            }
        }

        public bool IsRepeat
        {
            get { return _isRepeat; }
            set
            {
                if (_isRepeat != value)
                {
                    _isRepeat = value;
                    OnPropertyChanged("IsRepeat");
                }
            }
        }

        public bool IsBusy
        {
            get { return _trackPlayer != null && _trackPlayer.IsBusy; }
        }

        public TimeSpan TrackPosition
        {
            get { return _trackPlayer != null ? _trackPlayer.Position : TimeSpan.Zero; }
        }

        public TimeSpan TrackDuration
        {
            get { return _trackPlayer != null ? _trackPlayer.Duration : TimeSpan.Zero; }
        }

        public TimeSpan TrackDownloaded
        {
            get { return _trackPlayer != null ? _trackPlayer.Downloaded : TimeSpan.Zero; }
        }

        /// <summary>
        /// 0..1.
        /// </summary>
        public double Volume
        {
            get { return _volume; }
            set
            {
                _volume = value;
                if (_trackPlayer != null)
                    _trackPlayer.Volume = value;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Plays the track, which need not be in the playlist. Without a track: resumes the
        /// current track, or starts it, or else the first of the playlist.
        /// </summary>
        public void Play(PlaylistTrack track = null)
        {
            if (_trackPlayer == null)
                return;

            if (track != null)
            {
                StartTrack(track);
            }
            else if (_currentTrack == null)
            {
                var order = Order();
                if (order.Count > 0)
                    StartTrack(order[0]);
            }
            else if (_loadedTrack == _currentTrack)
            {
                IsPlayed = true;
                _trackPlayer.Play();
            }
            else
            {
                StartTrack(_currentTrack);
            }
        }

        /// <summary>
        /// A track still being found or loaded is dropped; Play starts it again.
        /// </summary>
        public void Pause()
        {
            if (_trackPlayer != null && _trackPlayer.IsBusy)
            {
                _trackPlayer.Stop();
                _loadedTrack = null;
            }
            else if (_trackPlayer != null)
            {
                _trackPlayer.Pause();
            }
            IsPlayed = false;
        }

        /// <summary>
        /// Goes to the next track; it plays only while playing.
        /// </summary>
        public void Next(bool loopPlaylist)
        {
            var order = Order();
            int index = order.IndexOf(_currentTrack) + 1;
            if (index >= order.Count)
            {
                if (!loopPlaylist || order.Count == 0)
                {
                    OnPlaylistFinished(true);
                    return;
                }
                index = 0;
            }
            ChangeTrack(order[index]);
        }

        /// <summary>
        /// Goes to the previous track; it plays only while playing.
        /// </summary>
        public void Previous(bool loopPlaylist)
        {
            var order = Order();
            int index = order.IndexOf(_currentTrack) - 1;
            if (index < 0)
            {
                if (!loopPlaylist || order.Count == 0)
                {
                    OnPlaylistFinished(false);
                    return;
                }
                index = order.Count - 1;
            }
            ChangeTrack(order[index]);
        }

        public void Seek(TimeSpan position)
        {
            if (_trackPlayer != null)
                _trackPlayer.Seek(position);
        }

        /// <summary>
        /// Stops and forgets the current track.
        /// </summary>
        public void Reset()
        {
            if (_trackPlayer != null)
                _trackPlayer.Stop();
            _loadedTrack = null;
            IsPlayed = false;
            CurrentTrack = null;
        }

        #endregion

        #region Private methods

        private void StartTrack(PlaylistTrack track)
        {
            CurrentTrack = track;
            _loadedTrack = track;
            IsPlayed = true;
            _trackPlayer.Play(track);
        }

        private void ChangeTrack(PlaylistTrack track)
        {
            if (_isPlayed && _trackPlayer != null)
            {
                StartTrack(track);
                return;
            }
            if (_trackPlayer != null)
                _trackPlayer.Stop();
            _loadedTrack = null;
            CurrentTrack = track;
        }

        /// <summary>
        /// The playlist's tracks in playing order. The shuffled order is made once, starting with
        /// the current track, and made again when the playlist or its tracks change.
        /// </summary>
        private IList<PlaylistTrack> Order()
        {
            if (_playlist == null)
                return new PlaylistTrack[0];
            if (!_isShuffle)
                return _playlist.Tracks;

            if (_shuffleOrder == null)
            {
                _shuffleOrder = _playlist.Tracks.Where(t => t != _currentTrack).OrderBy(t => _random.Next()).ToList();
                if (_playlist.Tracks.Contains(_currentTrack))
                    _shuffleOrder.Insert(0, _currentTrack);
            }
            return _shuffleOrder;
        }

        private void OnTracksChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            _shuffleOrder = null;
        }

        private void OnPlaylistFinished(bool isDirectionForward)
        {
            var handler = PlaylistFinished;
            if (handler != null)
                handler(this, isDirectionForward);
        }

        private void OnTrackPlayerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "Position":
                    OnPropertyChanged("TrackPosition");
                    break;
                case "Duration":
                    OnPropertyChanged("TrackDuration");
                    break;
                case "Downloaded":
                    OnPropertyChanged("TrackDownloaded");
                    break;
                case "IsBusy":
                    OnPropertyChanged("IsBusy");
                    break;
                case "IsPlaying":
                    // A version change plays the track even while paused; playing is then on.
                    GlobalDispatcher.Instance.BeginInvoke(() =>
                    {
                        if (_trackPlayer != null && _trackPlayer.IsPlaying && _currentTrack != null)
                        {
                            _loadedTrack = _currentTrack;
                            IsPlayed = true;
                        }
                    });
                    break;
            }
        }

        private void OnTrackFinished(object sender, EventArgs args)
        {
            GlobalDispatcher.Instance.BeginInvoke(() =>
            {
                if (!_isPlayed || _currentTrack == null)
                    return;
                if (_isRepeat)
                    StartTrack(_currentTrack);
                else
                    Next(false);
            });
        }

        private void OnTrackPlayerError(object sender, ErrorEventArgs args)
        {
            GlobalDispatcher.Instance.BeginInvoke(() =>
            {
                var handler = TrackPlayerErrorOccurred;
                if (handler != null)
                    handler(this, args);
            });
        }

        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
