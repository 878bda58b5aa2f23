/*
 * Turns a playlist track into a native Track and hands it to a Search, which sends it to a
 * snapshot of the searchers and collects their answers. OnSearchFinished filters and sorts the
 * tokens into the version list, and PlayVersion makes the version's player current, moving the
 * event hooks from the old player to the new one. Searcher answers may come on other threads, so
 * _sync guards the search, the versions and the index. Each Search is compared with _search, so
 * answers from a search replaced by Stop or a new Play are ignored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SolraVio.Interface;
using SolraVio.Playback.Playlists;

namespace SolraVio.Playback
{
    /// <summary>
    /// Plays a track by asking every content searcher for sources (tokens), ordering them by Rank,
    /// best first, and playing the first whose content-provider id has a player. The others are
    /// the track's versions, which NextVersion and PreviousVersion step through. The current
    /// player's changes, end and errors are passed on; ErrorOccurred is also raised when no source
    /// is found.
    /// </summary>
    public class PlayerDispatcher : IPlayerDispatcher, IMultiVersionTrackPlayer
    {
        /// <summary>
        /// Guards _search, _versions and _versionIndex against searcher callbacks on other threads.
        /// </summary>
        private readonly object _sync = new object();
        private List<ISearcher> _contentSearchers = new List<ISearcher>();
        private Dictionary<object, ITrackTokenPlayer> _players = new Dictionary<object, ITrackTokenPlayer>();
        private ITrackTokenPlayer _currentPlayer;
        /// <summary>
        /// Only tokens whose provider has a player, best Rank first; _versionIndex is the one
        /// playing. Empty after Stop.
        /// </summary>
        private List<ITrackToken> _versions = new List<ITrackToken>();
        private int _versionIndex;
        private Search _search;
        /// <summary>
        /// Kept here so a player that becomes current later gets the same level; starts at full
        /// volume.
        /// </summary>
        private double _volume = 1;

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler Finished;

        public event EventHandler<ErrorEventArgs> ErrorOccurred;

        #region Public properties

        public List<ISearcher> ContentSearchers
        {
            get { return _contentSearchers; }
            set { _contentSearchers = value; }
        }

        public Dictionary<object, ITrackTokenPlayer> Players
        {
            get { return _players; }
            set { _players = value; }
        }

        public ITrackTokenPlayer CurrentPlayer
        {
            get { return _currentPlayer; }
        }

        public bool HasNextVersion
        {
            get
            {
                // With 3 versions at index 2: 2 < 2 is false. With none: 0 < -1 is false.
                lock (_sync)
                    return _versionIndex < _versions.Count - 1;
            }
        }

        public bool HasPreviousVersion
        {
            get
            {
                lock (_sync)
                    return _versionIndex > 0 && _versions.Count > 0;
            }
        }

        public bool IsPlaying
        {
            get { return _currentPlayer != null && _currentPlayer.IsPlaying; }
        }

        /// <summary>
        /// True while searching and while the current player loads.
        /// </summary>
        public bool IsBusy
        {
            // _search is set from Play until every searcher has answered, or until Stop drops it.
            get { return _search != null || (_currentPlayer != null && _currentPlayer.IsBusy); }
        }

        public TimeSpan Position
        {
            get { return _currentPlayer != null ? _currentPlayer.Position : TimeSpan.Zero; }
        }

        public TimeSpan Duration
        {
            get { return _currentPlayer != null ? _currentPlayer.Duration : TimeSpan.Zero; }
        }

        public TimeSpan Downloaded
        {
            get { return _currentPlayer != null ? _currentPlayer.Downloaded : TimeSpan.Zero; }
        }

        public double Volume
        {
            get { return _volume; }
            set
            {
                _volume = value;
                // Other players get the value when PlayVersion makes them current.
                if (_currentPlayer != null)
                    _currentPlayer.Volume = value;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Stops what plays and searches sources for the track; playing starts when every searcher
        /// has answered.
        /// </summary>
        public void Play(PlaylistTrack track)
        {
            if (track == null)
                throw new ArgumentNullException("track");

            // Dropping the previous search first keeps its late answers from starting playback of
            // the old track.
            Stop();
            Search search;
            lock (_sync)
                _search = search = new Search(this, _contentSearchers.ToList());
            OnPropertyChanged("IsBusy");
            // Started outside the lock. With no searchers, or ones that answer at once,
            // OnSearchFinished runs inside this call.
            search.Start(ToNativeTrack(track));
        }

        public void Play()
        {
            if (_currentPlayer != null)
                _currentPlayer.Play();
        }

        public void Pause()
        {
            if (_currentPlayer != null)
                _currentPlayer.Pause();
        }

        /// <summary>
        /// Stops the current player and drops a search still running and the track's versions.
        /// </summary>
        public void Stop()
        {
            lock (_sync)
            {
                DropSearch();
                _versions = new List<ITrackToken>();
                _versionIndex = 0;
            }
            // The player stays current and hooked, so Play() and Seek still reach it.
            if (_currentPlayer != null)
                _currentPlayer.Stop();
            OnVersionsChanged();
            OnPropertyChanged("IsBusy");
        }

        public void Seek(TimeSpan position)
        {
            if (_currentPlayer != null)
                _currentPlayer.Seek(position);
        }

        public void NextVersion()
        {
            ChangeVersion(1);
        }

        public void PreviousVersion()
        {
            ChangeVersion(-1);
        }

        #endregion

        #region Private methods

        private static Track ToNativeTrack(PlaylistTrack track)
        {
            // Otherwise the track is built from the playlist fields and needs a LocalTrack for its
            // Url. Duration is cut to whole seconds: 3:05.7 gives 185.
            if (track.MusicInfoTrack != null)
                return track.MusicInfoTrack.NativeTrack;

            return new Track
            {
                TrackName = track.Name,
                RelatedArtist = track.ArtistName != null ? new Artist(track.ArtistName) : null,
                Duration = (int)track.Duration.TotalSeconds,
                Url = track.LocalTrack.FilePath
            };
        }

        private void DropSearch()
        {
            if (_search != null)
            {
                // Detached before being forgotten, so it unhooks from the searchers and ignores
                // answers that are still on the way.
                _search.Detach();
                _search = null;
            }
        }

        private void OnSearchFinished(Search search, IEnumerable<ITrackToken> tokens)
        {
            lock (_sync)
            {
                // Answers from a search that Stop or a newer Play has replaced end here.
                if (search != _search)
                    return;
                _search = null;
                // OrderByDescending is stable, so equal ranks keep searcher order: A 2, B 5, C 5
                // gives B, C, A.
                _versions = tokens.Where(t => t != null && t.ContentProviderId != null && _players.ContainsKey(t.ContentProviderId))
                                  .OrderByDescending(t => t.Rank)
                                  .ToList();
                _versionIndex = 0;
            }
            OnPropertyChanged("IsBusy");
            if (_versions.Count == 0)
            {
                // Raised with this as sender, which OnErrorOccurred accepts alongside the current
                // player.
                OnErrorOccurred(this, new ErrorEventArgs(new InvalidOperationException("No source found for the track")));
                return;
            }
            PlayVersion();
        }

        private void ChangeVersion(int step)
        {
            lock (_sync)
            {
                int index = _versionIndex + step;
                // From index 0, a step of -1 gives -1 and nothing changes; HasNextVersion and
                // HasPreviousVersion use the same bounds.
                if (index < 0 || index >= _versions.Count)
                    return;
                _versionIndex = index;
            }
            // Played outside the lock, because playing raises events into outside code.
            PlayVersion();
        }

        /// <summary>
        /// Plays the version at _versionIndex, on its player, which becomes the current one.
        /// </summary>
        private void PlayVersion()
        {
            ITrackToken token;
            lock (_sync)
                token = _versions[_versionIndex];

            var player = _players[token.ContentProviderId];
            // For the same player, only Play(token) below changes the source. For another player,
            // the old one is unhooked and stopped so its sound and late events do not mix in, and
            // the new one gets the volume.
            if (player != _currentPlayer)
            {
                if (_currentPlayer != null)
                {
                    _currentPlayer.PropertyChanged -= OnPlayerPropertyChanged;
                    _currentPlayer.Finished -= OnPlayerFinished;
                    _currentPlayer.ErrorOccurred -= OnErrorOccurred;
                    _currentPlayer.Stop();
                }
                _currentPlayer = player;
                _currentPlayer.PropertyChanged += OnPlayerPropertyChanged;
                _currentPlayer.Finished += OnPlayerFinished;
                _currentPlayer.ErrorOccurred += OnErrorOccurred;
                _currentPlayer.Volume = _volume;
                OnPropertyChanged("CurrentPlayer");
            }
            // The version flags are raised before playing, because every path that reaches this
            // call has changed the index.
            OnVersionsChanged();
            player.Play(token);
        }

        private void OnVersionsChanged()
        {
            OnPropertyChanged("HasNextVersion");
            OnPropertyChanged("HasPreviousVersion");
        }

        private void OnPlayerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // A player that is no longer current may still raise events; they are dropped here.
            if (sender == _currentPlayer)
                OnPropertyChanged(args.PropertyName);
        }

        private void OnPlayerFinished(object sender, EventArgs args)
        {
            var handler = Finished;
            if (sender == _currentPlayer && handler != null)
                handler(this, EventArgs.Empty);
        }

        private void OnErrorOccurred(object sender, ErrorEventArgs args)
        {
            var handler = ErrorOccurred;
            if ((sender == this || sender == _currentPlayer) && handler != null)
                handler(this, args);
        }

        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        /// <summary>
        /// One search of a track: it waits for every searcher's answer (an error or a cancel
        /// counts as no sources) and hands the tokens, in searcher order, to the dispatcher.
        /// </summary>
        private class Search
        {
            private readonly PlayerDispatcher _owner;
            private readonly List<ISearcher> _searchers;
            /// <summary>
            /// One slot per searcher, in list order; null means that searcher has not answered yet.
            /// </summary>
            private readonly IEnumerable<ITrackToken>[] _results;
            /// <summary>
            /// Counts down from the number of searchers; the answer that brings it to zero finishes
            /// the search.
            /// </summary>
            private int _pending;
            private bool _isDetached;

            public Search(PlayerDispatcher owner, List<ISearcher> searchers)
            {
                _owner = owner;
                _searchers = searchers;
                _results = new IEnumerable<ITrackToken>[searchers.Count];
                _pending = searchers.Count;
            }

            public void Start(Track track)
            {
                if (_searchers.Count == 0)
                {
                    _owner.OnSearchFinished(this, new ITrackToken[0]);
                    return;
                }
                // All handlers are attached before any search starts, so a searcher that answers
                // at once is heard, and Detach finds every handler attached.
                foreach (var searcher in _searchers)
                {
                    searcher.Completed += OnCompleted;
                    searcher.ErrorOccured += OnFailed;
                    searcher.Cancelled += OnFailed;
                }
                foreach (var searcher in _searchers)
                    searcher.StartSearch(track);
            }

            public void Detach()
            {
                // Locking this guards _isDetached, _results and _pending against answers arriving
                // on several threads.
                lock (this)
                    _isDetached = true;
                foreach (var searcher in _searchers)
                {
                    searcher.Completed -= OnCompleted;
                    searcher.ErrorOccured -= OnFailed;
                    searcher.Cancelled -= OnFailed;
                }
            }

            private void OnCompleted(object sender, IEnumerable<ITrackToken> result)
            {
                // The result is copied to a list when the answer arrives.
                Done(sender, result.ToList());
            }

            private void OnFailed(object sender, EventArgs args)
            {
                Done(sender, new ITrackToken[0]);
            }

            private void Done(object sender, IEnumerable<ITrackToken> result)
            {
                int index = _searchers.IndexOf(sender as ISearcher);
                lock (this)
                {
                    // A sender not in the list gives -1, and a second answer from the same
                    // searcher finds its slot filled; both are ignored.
                    if (_isDetached || index < 0 || _results[index] != null)
                        return;
                    _results[index] = result;
                    // With three searchers, _pending goes 3, 2, 1, 0; only the last answer gets
                    // past this line.
                    if (--_pending > 0)
                        return;
                }
                // The owner is called outside the lock; SelectMany keeps searcher order whatever
                // order the answers came in.
                Detach();
                _owner.OnSearchFinished(this, _results.SelectMany(r => r).ToList());
            }
        }
    }
}
