using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using NLog;
using SolraVio.LocalMusicStorage;
using SolraVio.Models.MusicInfo;
using SolraVio.Playback.Playlists;
using SolraVio.PlaylistSync.RemotePlaylists;
using SolraVio.PlaylistSync.SyncLogic.Actions;
using SolraVio.PlaylistSync.SyncLogic.PlaylistActions;
using SolraVio.Tools;

namespace SolraVio.PlaylistSync.SyncLogic
{
    /// <summary>
    /// Keeps the local playlists and the account's playlists in step. Local changes are recorded
    /// in the action log at all times; while started, a background thread sends them to the
    /// account, right after each change and every half minute, and brings the account's playlists
    /// back into the local storage.
    /// </summary>
    /// <remarks>
    /// A local playlist the account does not hold is sent to it whole, unless the account held it
    /// at the last sync: then it was deleted there and is deleted here too.
    /// </remarks>
    public class SyncController : INotifyPropertyChanged
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private static readonly TimeSpan SyncInterval = TimeSpan.FromSeconds(30);

        private readonly PlaylistStorage _localStorage;
        private readonly IRemotePlaylistsService _remotePlaylistsService;
        private readonly ActionLog _actionLog = new ActionLog();
        private readonly AutoResetEvent _wakeUp = new AutoResetEvent(false);
        private readonly object _lock = new object();

        private Thread _thread;
        private bool _isRunning;
        private bool _isApplyingRemote;
        private DateTime _lastSyncTime;

        public event PropertyChangedEventHandler PropertyChanged;

        public SyncController(PlaylistStorage localStorage, IRemotePlaylistsService remotePlaylistsService)
        {
            if (localStorage == null)
                throw new ArgumentNullException("localStorage");
            if (remotePlaylistsService == null)
                throw new ArgumentNullException("remotePlaylistsService");

            _localStorage = localStorage;
            _remotePlaylistsService = remotePlaylistsService;

            _localStorage.Playlists.CollectionChanged += OnPlaylistsChanged;
            foreach (var playlist in _localStorage.Playlists.ToList())
                Attach(playlist);

            _actionLog.ActionAdded += (sender, args) => _wakeUp.Set();
        }

        public ActionLog ActionLog
        {
            get { return _actionLog; }
        }

        /// <summary>
        /// When the playlists were last in step with the account; raised on the sync thread.
        /// </summary>
        public DateTime LastSyncTime
        {
            get { return _lastSyncTime; }
            private set
            {
                if (_lastSyncTime == value)
                    return;

                _lastSyncTime = value;
                OnPropertyChanged("LastSyncTime");
            }
        }

        /// <summary>
        /// Starts syncing: at once, then after each local change and every half minute.
        /// </summary>
        public void Start()
        {
            lock (_lock)
            {
                _isRunning = true;
                if (_thread == null)
                {
                    // A wake-up left from while no thread ran (a Stop, a change) is for the round
                    // the new thread makes at once, not for a second one after it.
                    _wakeUp.Reset();
                    _thread = new Thread(Run) { IsBackground = true, Name = "Playlist sync" };
                    _thread.Start();
                }
                else
                    _wakeUp.Set();
            }
        }

        /// <summary>
        /// Stops syncing after the round under way, if any. Changes are still recorded.
        /// </summary>
        public void Stop()
        {
            lock (_lock)
            {
                _isRunning = false;
                _wakeUp.Set();
            }
        }

        #region Sync thread

        private void Run()
        {
            while (true)
            {
                lock (_lock)
                {
                    if (!_isRunning)
                    {
                        _thread = null;
                        return;
                    }
                }

                try
                {
                    if (_remotePlaylistsService.IsAvailable && !SyncOnce())
                        continue;
                }
                catch (Exception exception)
                {
                    Log.Warn(exception, "Playlist sync failed");
                }

                _wakeUp.WaitOne(SyncInterval);
            }
        }

        /// <summary>
        /// One round: the logged actions and the new local playlists go into the account, then the
        /// account's playlists into the local storage. Returns false when the account changed in
        /// between, to be tried again at once.
        /// </summary>
        private bool SyncOnce()
        {
            string account = _remotePlaylistsService.AccountName;
            var synced = _actionLog.GetSyncedPlaylists(account);
            var actions = _actionLog.GetActions();

            int revision;
            var playlists = _remotePlaylistsService.GetPlaylists(out revision);
            foreach (var action in actions)
                action.Apply(playlists);

            bool hasNewPlaylists = false;
            GlobalDispatcher.Instance.Invoke(() =>
            {
                var local = _localStorage.Playlists;
                for (int i = 0; i < local.Count; i++)
                {
                    if (synced.Contains(local[i].Guid) || playlists.Any(p => p.Guid == local[i].Guid))
                        continue;

                    playlists.Insert(Math.Min(i, playlists.Count), new RemotePlaylist
                    {
                        Guid = local[i].Guid,
                        Name = local[i].Name,
                        Tracks = local[i].Tracks.Select(ToRemote).ToList()
                    });
                    hasNewPlaylists = true;
                }
            });

            if (actions.Count > 0 || hasNewPlaylists)
            {
                if (!_remotePlaylistsService.PutPlaylists(playlists, revision))
                    return false;

                _actionLog.RemoveFirst(actions.Count);
            }

            GlobalDispatcher.Instance.Invoke(() =>
            {
                // Changes made during this round are not in the account yet: they stay on top.
                var local = playlists.Select(p => new RemotePlaylist { Guid = p.Guid, Name = p.Name, Tracks = p.Tracks.ToList() }).ToList();
                foreach (var action in _actionLog.GetActions())
                    action.Apply(local);

                ApplyToLocal(local, synced);
            });

            _actionLog.SetSyncedPlaylists(account, playlists.Select(p => p.Guid));
            LastSyncTime = DateTime.Now;
            return true;
        }

        /// <summary>
        /// Makes the local storage hold the given playlists, in their order, with Add, Remove and
        /// Move changes only. A local playlist they lack is kept unless the account held it at the
        /// last sync.
        /// </summary>
        private void ApplyToLocal(List<RemotePlaylist> playlists, HashSet<Guid> synced)
        {
            _isApplyingRemote = true;
            try
            {
                var local = _localStorage.Playlists;
                foreach (var gone in local.Where(l => synced.Contains(l.Guid) && playlists.All(p => p.Guid != l.Guid)).ToList())
                    local.Remove(gone);

                for (int i = 0; i < playlists.Count; i++)
                {
                    var remote = playlists[i];
                    var playlist = local.FirstOrDefault(l => l.Guid == remote.Guid);
                    if (playlist == null)
                    {
                        playlist = new Playlist { Guid = remote.Guid, Name = remote.Name };
                        if (local.Count > 0)
                            playlist.MusicInfoStorage = local[0].MusicInfoStorage;
                        local.Add(playlist);
                    }
                    // A new playlist is added at the end and moved in place, as the list's
                    // watchers follow the moves.
                    if (local.IndexOf(playlist) != i)
                        local.Move(local.IndexOf(playlist), Math.Min(i, local.Count - 1));

                    if (playlist.Name != remote.Name)
                        playlist.Name = remote.Name;
                    ApplyToLocal(playlist, remote.Tracks);
                }
            }
            finally
            {
                _isApplyingRemote = false;
            }
        }

        private void ApplyToLocal(Playlist playlist, List<RemoteTrack> tracks)
        {
            var local = playlist.Tracks;

            // Local tracks the list lacks are removed first, so that the rest need few moves.
            var unmatched = tracks.ToList();
            foreach (var track in local.ToList())
            {
                int index = unmatched.FindIndex(ToRemote(track).Matches);
                if (index >= 0)
                    unmatched.RemoveAt(index);
                else
                    local.Remove(track);
            }

            for (int i = 0; i < tracks.Count; i++)
            {
                int found = -1;
                for (int k = i; k < local.Count && found < 0; k++)
                {
                    if (tracks[i].Matches(ToRemote(local[k])))
                        found = k;
                }

                if (found < 0)
                    local.Insert(i, FromRemote(tracks[i]));
                else if (found != i)
                    local.Move(found, i);
            }
        }

        #endregion

        #region Recording local changes

        private void Attach(Playlist playlist)
        {
            playlist.Tracks.CollectionChanged += OnTracksChanged;
            playlist.PropertyChanged += OnPlaylistPropertyChanged;
        }

        private void Detach(Playlist playlist)
        {
            playlist.Tracks.CollectionChanged -= OnTracksChanged;
            playlist.PropertyChanged -= OnPlaylistPropertyChanged;
        }

        private void OnPlaylistsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (Playlist playlist in e.NewItems)
                    Attach(playlist);
            }

            if (e.OldItems == null || e.Action == NotifyCollectionChangedAction.Move)
                return;

            foreach (Playlist playlist in e.OldItems)
            {
                Detach(playlist);
                if (!_isApplyingRemote)
                    _actionLog.Add(new DeleteAction { PlaylistGuid = playlist.Guid });
            }
        }

        private void OnPlaylistPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var playlist = (Playlist)sender;
            if (!_isApplyingRemote && e.PropertyName == "Name")
                _actionLog.Add(new RenamePlaylistAction { PlaylistGuid = playlist.Guid, Name = playlist.Name });
        }

        /// <summary>
        /// Records Add, Remove, Replace and Move of a playlist's tracks. A Reset (Clear) tells
        /// nothing of what was removed and is not recorded.
        /// </summary>
        private void OnTracksChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var playlist = _localStorage.Playlists.FirstOrDefault(p => p.Tracks == sender);
            if (_isApplyingRemote || playlist == null)
                return;

            if (e.Action == NotifyCollectionChangedAction.Move)
            {
                _actionLog.Add(new MoveAction
                {
                    PlaylistGuid = playlist.Guid,
                    Track = ToRemote((PlaylistTrack)e.OldItems[0]),
                    OldIndex = e.OldStartingIndex,
                    NewIndex = e.NewStartingIndex
                });
                return;
            }

            if (e.OldItems != null)
            {
                foreach (PlaylistTrack track in e.OldItems)
                    _actionLog.Add(new DeleteAction { PlaylistGuid = playlist.Guid, Track = ToRemote(track), Index = e.OldStartingIndex });
            }

            if (e.NewItems != null)
            {
                for (int i = 0; i < e.NewItems.Count; i++)
                {
                    var track = ToRemote((PlaylistTrack)e.NewItems[i]);
                    _actionLog.Add(new AddAction { PlaylistGuid = playlist.Guid, Track = track, Index = e.NewStartingIndex + i });
                }
            }
        }

        #endregion

        private static RemoteTrack ToRemote(PlaylistTrack track)
        {
            return new RemoteTrack
            {
                Name = track.Name,
                ArtistName = track.ArtistName,
                AlbumName = track.AlbumName,
                AlbumYear = track.AlbumYear,
                Duration = track.Duration,
                FilePath = track.LocalTrack != null ? track.LocalTrack.FilePath : null
            };
        }

        private static PlaylistTrack FromRemote(RemoteTrack track)
        {
            if (track.FilePath != null)
                return new PlaylistTrack(new LocalTrack(track.FilePath));

            var artist = track.ArtistName != null ? new Artist(track.ArtistName) : null;
            var album = track.AlbumName != null ? new Album(track.AlbumName, artist) { Year = track.AlbumYear } : null;
            return new PlaylistTrack(new Track(track.Name, artist, album, track.Duration));
        }

        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
