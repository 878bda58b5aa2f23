/*
 * Acts as the view model of the player screen. It loads saved playlists on a pool thread and
 * mirrors the model playlist collection into view models on the UI dispatcher. It drives one
 * PlaylistPlayer, whose track player is a dispatcher that picks a track player for each content
 * provider. Playback changes come back through property-change handlers, which mark the playing
 * track and playlist, switch the source between the active playlist and the auto playlist, and
 * request a large cover for the current track. File and playlist imports run one parser at a time;
 * while one is busy, later file batches and playlist paths are queued and resumed from each
 * completion or error handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Common;
using Common.Commands;
using Common.DravotoDialogs;
using Common.Interfaces;
using Common.Mediator;
using Common.ViewModels;
using SolraVio.BassPlayer;
using SolraVio.Downloader.AudioExtractor;
using SolraVio.Interface;
using SolraVio.LocalMusicStorage;
using SolraVio.Models;
using SolraVio.Models.MusicInfo;
using SolraVio.Playback;
using SolraVio.Playback.Playlists;
using SolraVio.Playback.Universal;
using SolraVio.PlaylistParser;
using SolraVio.Tools;
using SolraVio.UI.PlaylistSyncUtils;
using SolraVio.UI.Settings;
using SolraVio.UI.Resx;
using SimMetricsApi = SimMetrics.Net.API;
using SimMetricsMetricUtilities = SimMetrics.Net.Metric;

namespace SolraVio.UI.ViewModels
{
    /// <summary>
    /// Work that starts off the UI thread, namely start-up loading and parser callbacks, changes
    /// the view-model collection and ActivePlaylist only through GlobalDispatcher.Invoke.
    /// </summary>
    public class PlayerViewModel : ViewModelBase
    {
        #region Static fields

        /// <summary>
        /// Memory quota handed to the in-memory storage that keeps large covers; its folder is
        /// bound later, on the pool thread.
        /// </summary>
        private const int LargeCoverStorageMemoryQuota = 36700160;
        /// <summary>
        /// Provider ids used as keys of _trackPlayers and as the ids given to the content
        /// searchers.
        /// </summary>
        private const string VkontakteContentProviderId = "vk.com";
        private const string LocalFilesContentProviderId = "LocalFiles";
        private const string YouTubeContentProviderId = "youtube.com";

        #endregion

        #region Fields

        /// <summary>
        /// Static, so the video player and cover viewer are shown only on the first play of the
        /// process, across all instances of this class.
        /// </summary>
        private static bool isNeedShowPlayer = true;

        private readonly string DefaultPlaylistName = SolraVio_UI.playlistDefaultName;
        private readonly string NewPlaylistName = SolraVio_UI.playlistNewPlaylistName;

        private SolraVio.Playback.PlaylistPlayer _player;
        private DelegateCommand _addNewPlaylistCommand;
        private DelegateCommand _clearPlaylistCommand;
        private DelegateCommand _nextVersionCommand;
        private DelegateCommand _previousVersionCommand;
        private DelegateCommand _importLocalPlaylistCommand;
        private PlayListViewModel _activePlaylist;
        private PlaylistTrackViewModel _currentTrack;
        private CoverStorage _coverStorage;
        private CoverStorage _largeCoverStorage;
        private CoverProvider _largeCoverProvider;
        private CoverProvider _smallCoverProvider;
        private PlaylistCoverValidator _playlistCoverValidator;
        private PlaylistStorage _playlistStorage;
        private Storage _musicInfoStorage;
        private SyncManager _syncManager;
        private Playlist _autoPlaylist;
        private IMultiVersionTrackPlayer _multiVersionTrackPlayer;
        private IPlayerDispatcher _playerDispatcher;
        private IPlayer _webPlayer;
        private EmergencyTrackPlayerSwitcher _emergencyTrackPlayerSwitcher;
        private ISearcher _youTubeSearcher;
        /// <summary>
        /// Keyed by provider id; these same list and dictionary instances are assigned to the
        /// player dispatcher in InitializePlayers.
        /// </summary>
        private Dictionary<object, ITrackTokenPlayer> _trackPlayers;
        private List<ISearcher> _contentSearchers;
        private IPlaylistParser _playlistParser;
        /// <summary>
        /// Playlist that receives tracks from the running parser: a new playlist for a playlist
        /// file, or the target playlist for a batch of audio files; null when no import runs.
        /// </summary>
        private Playlist _importingLocalPlaylist;
        /// <summary>
        /// Playlist file paths waiting for the current import to end; ContinuePlaylistsImport
        /// starts them one at a time, after any queued file batches.
        /// </summary>
        private List<string> _playlistsToImport;
        /// <summary>
        /// Audio-file batches, each paired with the playlist that was active when it arrived; they
        /// are taken before queued playlist paths.
        /// </summary>
        private List<Tuple<Playlist, IEnumerable<string>>> _filesImportQueue;
        /// <summary>
        /// True while a parser runs; ImportFiles queues work instead of starting a second parser
        /// while it is set.
        /// </summary>
        private bool _isPlaylistImporting;
        private bool _hasNextVersion;
        private bool _hasPreviousVersion;
        private bool _isWebPlayerActive;
        private bool _isReady;
        private Bitmap _currentLargeCover;
        private bool _usingAutoPlaylistAsSource;
        private PreferencesStorage _preferencesStorage;
        private DelegateCommand _importFilesCommand;
        /// <summary>
        /// Set by ImportFiles when playback must start; while true, parsed tracks are held back
        /// until they report a change named "All", and the completion handler starts playback.
        /// </summary>
        private bool _needStartPlayAfterLaunch;
        /// <summary>
        /// Set when a parsed track matches one already in the target playlist, so that playback
        /// starts on the existing track.
        /// </summary>
        private bool _needPlayExistingFile;

        /// <summary>
        /// Name similarity and artist similarity must both exceed this, with equal durations, for
        /// two tracks to count as the same.
        /// </summary>
        private const Double SimilarityThreshold = 0.79;
        private SimMetricsApi.AbstractStringMetric _levensteinMetric = new SimMetricsMetricUtilities.Levenstein();

        #endregion

        #region Constructors

        /// <summary>
        /// Wires the storages, cover providers and player before any playlist is loaded. The
        /// Playlists collection and the storage subscription must exist before InitializeAsync,
        /// because its pool-thread load adds playlists through OnPlaylistsChanged. A null storage
        /// throws ArgumentNullException.
        /// </summary>
        public PlayerViewModel(Storage musicInfoStorage, bool enablePlaylistsSync = false)
        {
            if (musicInfoStorage == null) {
                throw new ArgumentNullException("musicInfoStorage");
            }

            _musicInfoStorage = musicInfoStorage;

            // Small covers are kept in files; the playlist storage is built over this cover
            // storage, which is bound to its folder only later, in InitializePlaylists.
            _coverStorage = new CoverStorage(CoverStorage.CoverStorageMode.Files);
            _playlistStorage = new PlaylistStorage(_coverStorage);

            _largeCoverStorage = new CoverStorage(CoverStorage.CoverStorageMode.Memory, LargeCoverStorageMemoryQuota);
            _largeCoverProvider = new CoverProvider(_largeCoverStorage, CoverProvider.CoverSize.Big, true);
            // Each finished large-cover request replaces CurrentLargeCover.
            _largeCoverProvider.Completed += OnLargeCoverCompleted;

            _preferencesStorage = new PreferencesStorage();

            _smallCoverProvider = new CoverProvider(_coverStorage, CoverProvider.CoverSize.Little, false);
            _playlistCoverValidator = new PlaylistCoverValidator(_playlistStorage, _smallCoverProvider);

            _player = new PlaylistPlayer();
            // Player events drive the track and playlist markers, error skipping and
            // end-of-playlist handling below.
            _player.PropertyChanged += OnPlayerPropertyChanged;
            _player.TrackPlayerErrorOccurred += OnPlayerError;
            _player.PlaylistFinished += OnPlaylistFinished;
            PlayerControlViewModel = new PlayerControlsViewModel(_player);

            Playlists = new ObservableCollection<PlayListViewModel>();
            // Every add, remove or move in the model collection is mirrored into Playlists by
            // OnPlaylistsChanged.
            _playlistStorage.Playlists.CollectionChanged += OnPlaylistsChanged;

            _autoPlaylist = new Playlist();

            // Both handlers run on the ApplicationClosing message: preferences are saved and
            // background cover validation is stopped.
            Mediator<ViewModelMessage>.Instance.Register(SavePreferencesStorageToDefaultFolder, ViewModelMessage.ApplicationClosing);
            Mediator<ViewModelMessage>.Instance.Register(StopPlaylistCoverValidation, ViewModelMessage.ApplicationClosing);

            _playlistsToImport = new List<string>();
            _filesImportQueue = new List<Tuple<Playlist, IEnumerable<string>>>();

            // Queues the playlist, preferences and large-cover load on a pool thread; IsReady
            // turns true on the UI thread when the load ends.
            InitializeAsync();
            InitializePlayers();

            // The sync manager is created only on request; once loading ends, IsReady switches on
            // its auto start.
            if (enablePlaylistsSync)
            {
                _syncManager = new SyncManager(_playlistStorage);
            }

            DragDropCommand = new SimpleCommand();
            DragDropCommand.ExecuteDelegate = DragDrop;
        }

        /// <summary>
        /// Builds the routing table. One universal player is stored under the vk.com, local-file
        /// and YouTube ids, local music gets its own searcher, and the dispatcher becomes the track
        /// player, which also moves the version subscription in the TrackPlayer setter.
        /// </summary>
        private void InitializePlayers()
        {
            _contentSearchers = new List<ISearcher>();
            _trackPlayers = new Dictionary<object, ITrackTokenPlayer>();
            _playerDispatcher = new PlayerDispatcher();
            _playerDispatcher.ContentSearchers = _contentSearchers;
            _playerDispatcher.Players = _trackPlayers;
            _playerDispatcher.PropertyChanged += OnMultiplayerPropertyChanged;

            var universalPlayer = new UniversalPlayer(new HybridYoutubeParser());
            _trackPlayers.Add(VkontakteContentProviderId, universalPlayer);
            _trackPlayers.Add(LocalFilesContentProviderId, universalPlayer);
            _contentSearchers.Add(new LocalMusicSearcher(LocalFilesContentProviderId));

            SetupUniversalPlayerAsYoutubePlayer(universalPlayer);
            TrackPlayer = _playerDispatcher;
        }

        /// <summary>
        /// Registers the YouTube searcher once and puts the given player under the YouTube id.
        /// Dictionary.Add throws if the id is already present, so the slot must be empty here, as
        /// it is at startup and after WebPlayer has removed it.
        /// </summary>
        private void SetupUniversalPlayerAsYoutubePlayer(UniversalPlayer universalPlayer)
        {
            if (_youTubeSearcher == null) {
                _youTubeSearcher = new FileFinder(SourceSite.YOUTUBE, YouTubeContentProviderId);
            }

            if (!_contentSearchers.Contains(_youTubeSearcher)) {
                _contentSearchers.Add(_youTubeSearcher);
            }

            _trackPlayers.Add(YouTubeContentProviderId, universalPlayer);
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Saves the chosen playlist's Guid to user settings on each change to a non-null value,
        /// and hands its model to the player unless the auto playlist is the current source.
        /// Setting the same value does nothing.
        /// </summary>
        public PlayListViewModel ActivePlaylist
        {
            get { 
                return _activePlaylist;
            }
            set
            {
                if (_activePlaylist == value) {
                    return;
                }

                _activePlaylist = value;

                if (_activePlaylist != null)
                {
                    UserSettings.Instance.LastSelectedPlaylist = _activePlaylist.Guid.ToString();
                    UserSettings.Instance.SaveToRegistry();
                }

                if (!UsingAutoPlaylistAsSource)
                {
                    // While the auto playlist is the source, the player keeps it; the new active
                    // playlist is handed over when UsingAutoPlaylistAsSource turns false.
                    _player.Playlist = _activePlaylist != null ? _activePlaylist.PlaylistModel : null;
                }

                OnPropertyChanged("ActivePlaylist");
            }
        }

        /// <summary>
        /// Reads and writes the PlaylistPlayer's track player. On a change it moves the
        /// version-change subscription from the old multi-version player to the new one and copies
        /// the new player's version flags, or clears both flags when the new player has no
        /// versions.
        /// </summary>
        public ITrackPlayer TrackPlayer
        {
            get { return _player.TrackPlayer; }
            set 
            {
                if (TrackPlayer == value) {
                    return;
                }

                if (_multiVersionTrackPlayer != null) {
                    _multiVersionTrackPlayer.PropertyChanged -= OnMultiVersionTrackPlayerPropertyChanged;
                }

                _player.TrackPlayer = value;
                _multiVersionTrackPlayer = TrackPlayer as IMultiVersionTrackPlayer;

                if (_multiVersionTrackPlayer != null) {
                    _multiVersionTrackPlayer.PropertyChanged += OnMultiVersionTrackPlayerPropertyChanged;
                    HasNextVersion = _multiVersionTrackPlayer.HasNextVersion;
                    HasPreviousVersion = _multiVersionTrackPlayer.HasPreviousVersion;
                }
                else {
                    HasNextVersion = false;
                    HasPreviousVersion = false;
                }
            }
        }

        /// <summary>
        /// Ignored when FlashPlayerAvailable is false. A track-token web player is wrapped,
        /// together with a fresh universal player, in an emergency switcher; the switcher's
        /// emergency-mode changes then refresh IsWebPlayerActive.
        /// </summary>
        public IPlayer WebPlayer
        {
            get { return _webPlayer; }
            set 
            {
                if (_webPlayer == value || !AwesomiumUtils.Utils.FlashPlayerAvailable) {
                    return;
                }

                // A web player that is a track-token player owns the YouTube slot. The switcher
                // below takes that slot over, from the old web player or from the universal
                // player that serves YouTube at startup.
                bool needRemoveOldYoutubePlayer = 
                    (_webPlayer != null) && (_webPlayer is ITrackTokenPlayer);

                if (needRemoveOldYoutubePlayer) 
                {
                    _contentSearchers.Remove(_youTubeSearcher);
                    _trackPlayers.Remove(YouTubeContentProviderId);
                }

                _webPlayer = value;
                var webPlayer = _webPlayer as ITrackTokenPlayer;

                if (webPlayer != null) {

                    if (_youTubeSearcher == null) {
                        _youTubeSearcher = new FileFinder(SourceSite.YOUTUBE, YouTubeContentProviderId);
                    }

                    if (!_contentSearchers.Contains(_youTubeSearcher)) {
                        _contentSearchers.Add(_youTubeSearcher);
                    }

                    var universalPlayer = new UniversalPlayer(new HybridYoutubeParser());

                    _emergencyTrackPlayerSwitcher = new EmergencyTrackPlayerSwitcher(webPlayer, universalPlayer);
                    _emergencyTrackPlayerSwitcher.PropertyChanged += OnEmergencyPlayerPropertyChanged;

                    // Indexer assignment works whether the slot is still held, as at startup, or
                    // was cleared above.
                    _trackPlayers[YouTubeContentProviderId] = _emergencyTrackPlayerSwitcher;
                }
                else {
                    // Reached when the new value is not a track-token player, including null. A
                    // universal player serves YouTube again, as at startup, in place of the old one.
                    if (_emergencyTrackPlayerSwitcher != null) {
                        _emergencyTrackPlayerSwitcher.PropertyChanged -= OnEmergencyPlayerPropertyChanged;
                        _emergencyTrackPlayerSwitcher = null;
                    }

                    if (needRemoveOldYoutubePlayer) {
                        SetupUniversalPlayerAsYoutubePlayer(new UniversalPlayer(new HybridYoutubeParser()));
                    }
                }

                OnPropertyChanged("WebPlayer");
            }
        }

        public ObservableCollection<PlayListViewModel> Playlists { get; private set; }
        public PlayerControlsViewModel PlayerControlViewModel { get; private set; }
        public Playlist AutoPlaylist { get { return _autoPlaylist; } }
        public SolraVio.Models.CoverStorage CoverStorage { get { return _coverStorage; } }
        public CoverProvider LargeCoverProvider { get { return _largeCoverProvider; } }

        public bool UsingAutoPlaylistAsSource
        {
            get { return _usingAutoPlaylistAsSource; }
            set {
                if (_usingAutoPlaylistAsSource == value) {
                    return;
                }

                _usingAutoPlaylistAsSource = value;
                // Looping is disabled for the auto playlist, so that its end reaches
                // OnPlaylistFinished and is passed on through AutoPlaylistFinished.
                if (_usingAutoPlaylistAsSource) {
                    _player.Playlist = AutoPlaylist;
                    PlayerControlViewModel.IsAllowLoopPlaylist = false;
                }
                else if (ActivePlaylist != null) {
                    _player.Playlist = ActivePlaylist.PlaylistModel;
                    PlayerControlViewModel.IsAllowLoopPlaylist = true;
                }
                else {
                    // With no active playlist, the player gets no playlist and the loop setting is
                    // left as it was.
                    _player.Playlist = null;
                }
                OnPropertyChanged("UsingAutoPlaylistAsSource");
            }
        }

        public bool HasNextVersion
        {
            get { return _hasNextVersion; }
            set
            {
                if (_hasNextVersion == value) {
                    return;
                }

                _hasNextVersion = value;
                OnPropertyChanged("HasNextVersion");
            }
        }

        public bool HasPreviousVersion
        {
            get { return _hasPreviousVersion; }
            set
            {
                if (_hasPreviousVersion == value) {
                    return;
                }

                _hasPreviousVersion = value;
                OnPropertyChanged("HasPreviousVersion");
            }
        }

        public bool IsWebPlayerActive
        {
            get { return _isWebPlayerActive; }
            private set
            {
                if (_isWebPlayerActive == value) {
                    return;
                }

                _isWebPlayerActive = value;
                OnPropertyChanged("IsWebPlayerActive");
            }
        }

        /// <summary>
        /// Set when the large-cover provider completes, and cleared before each new request so that
        /// the previous track's cover is not shown.
        /// </summary>
        public Bitmap CurrentLargeCover
        {
            get { return _currentLargeCover; }
            private set
            {
                if (_currentLargeCover == value) {
                    return;
                }

                _currentLargeCover = value;
                OnPropertyChanged("CurrentLargeCover");
            }
        }

        /// <summary>
        /// Raised once start-up loading ends; the change also enables the sync manager's auto start
        /// when syncing is on.
        /// </summary>
        public bool IsReady
        {
            get { return _isReady; }
            private set
            {
                if (_isReady == value) {
                    return;
                }

                _isReady = true;

                if (_syncManager != null)
                {
                    _syncManager.IsAutoStart = true;
                }

                OnPropertyChanged("IsReady");
            }
        }

        public SyncManager SyncManager
        {
            get { return _syncManager; }
        }

        /// <summary>
        /// Each command is created on first read and the same instance is returned afterwards.
        /// </summary>
        public ICommand AddNewPlaylistCommand
        {
            get
            {
                if (_addNewPlaylistCommand == null) {
                    _addNewPlaylistCommand = new DelegateCommand(AddNewPlaylistExecute);
                }

                return _addNewPlaylistCommand;
            }
        }

        public ICommand ClearPlaylistCommand
        {
            get
            {
                if (_clearPlaylistCommand == null) {
                    _clearPlaylistCommand = new DelegateCommand(ClearPlaylistExecute);
                }

                return _clearPlaylistCommand;
            }
        }

        /// <summary>
        /// Can-execute follows HasNextVersion, which mirrors the multi-version track player.
        /// </summary>
        public ICommand NextVersionCommand
        {
            get
            {
                if (_nextVersionCommand == null) {
                    _nextVersionCommand = new DelegateCommand(NextVersionExecute, NextVersionCanExecute);
                }

                return _nextVersionCommand;
            }
        }

        public ICommand PreviousVersionCommand
        {
            get
            {
                if (_previousVersionCommand == null) {
                    _previousVersionCommand = new DelegateCommand(PreviousVersionExecute, PreviousVersionCanExecute);
                }

                return _previousVersionCommand;
            }
        }

        public ICommand ImportLocalPlaylistCommand
        {
            get
            {
                if (_importLocalPlaylistCommand == null) {
                    _importLocalPlaylistCommand = new DelegateCommand(ImportLocalPlaylistExecute);
                }

                return _importLocalPlaylistCommand;
            }
        }

        public ICommand ImportFilesCommand
        {
            get
            {
                if (_importFilesCommand == null)
                {
                    _importFilesCommand = new DelegateCommand(ImportFilesExecute);
                }

                return _importFilesCommand;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised in place of a player reset when the auto playlist runs out; the bool gives the
        /// direction of travel.
        /// </summary>
        public event PlaylistPlayer.PlaylistFinishedHandler AutoPlaylistFinished;

        #endregion

        #region Public methods

        /// <summary>
        /// Sorts the paths by extension into audio files that BassPlayerWrapper supports, playlist
        /// files the parser reads, and all others. Audio files go to the active playlist, which
        /// must not be null. Playlist files are imported, each as a new playlist, only when the
        /// batch holds no audio files. Unknown files are reported in one dialog after the rest are
        /// started or queued.
        /// </summary>
        public void ImportFiles(IEnumerable<string> files, bool needStartPlay = false)
        {
            // Only sets the flag, before the import starts, so that the import's handlers see it on
            // whichever thread they run. Its completion handler starts playback.
            if (needStartPlay) {
                _needStartPlayAfterLaunch = true;
            }

            var bassAudioFiles = new List<string>();
            var playlistFiles = new List<string>();
            var unknownFiles = new List<string>();

            foreach (var path in files)
            {
                // Extensions keep their leading dot, as Path.GetExtension returns them.
                var extension = Path.GetExtension(path);

                if (BassPlayerWrapper.SupportedAudioFileFormats.Contains(extension))
                {
                    bassAudioFiles.Add(path);
                }
                else if (PlaylistParser.PlaylistParser.SupportedPlaylistFormats.HashFormats.Contains(extension))
                {
                    playlistFiles.Add(path);
                }
                else
                {
                    unknownFiles.Add(path);
                }
            }

            if (bassAudioFiles.Count != 0)
            {
                // While a parser runs, the batch is copied to an array and queued with the current
                // target playlist, so the target is fixed now rather than when the queue is
                // drained.
                if (_isPlaylistImporting)
                {
                    _filesImportQueue.Add(Tuple.Create(ActivePlaylist.PlaylistModel, (IEnumerable<string>)bassAudioFiles.ToArray()));
                }
                else
                {
                    AppendFilesToPlaylist(ActivePlaylist.PlaylistModel, bassAudioFiles);
                }

            }
            else if (playlistFiles.Count != 0)
            {
                IEnumerable<string> otherPlaylists;

                // When no import is running, the first playlist starts now and the rest wait;
                // otherwise every path waits. Example: three playlist files arriving while idle
                // start the first and queue two.
                if (!_isPlaylistImporting)
                {
                    StartImportLocalPlaylist(playlistFiles.First());
                    otherPlaylists = playlistFiles.Skip(1);
                }
                else
                {
                    otherPlaylists = playlistFiles;
                }

                if (otherPlaylists.Any()) {
                    _playlistsToImport.AddRange(otherPlaylists);
                }
            }

            if (unknownFiles.Count > 0)
            {
                ShowErrorDialog(unknownFiles);
            }

        }

        #endregion

        #region Private methods

        /// <summary>
        /// Adding to storage fires OnPlaylistsChanged, which creates the view model. When that view
        /// model is found, it becomes active, and the mediator asks the views to refresh the combo
        /// box layout and begin editing the new playlist.
        /// </summary>
        private void AddNewPlaylistExecute()
        {
            var newPlaylist = new Playlist();
            newPlaylist.Name = NewPlaylistName;
            newPlaylist.MusicInfoStorage = _musicInfoStorage;
            _playlistStorage.Playlists.Add(newPlaylist);

            var newPlaylistViewModel = Playlists
                .FirstOrDefault(item => item.PlaylistModel == newPlaylist);

            if (newPlaylistViewModel != null)
            {
                ActivePlaylist = newPlaylistViewModel;
                Mediator<ViewModelMessage>.Instance.NotifyColleagues(
                    ViewModelMessage.PlaylistComboBoxUpdateLayout, true);
                Mediator<ViewModelMessage>.Instance.NotifyColleagues(
                    ViewModelMessage.StartEditPlaylist, newPlaylistViewModel);
            }
        }

        /// <summary>
        /// Refuses when no playlist is active or only one remains, so this path never empties
        /// storage. After a Yes answer, the sender's model is removed and OnPlaylistsChanged
        /// chooses the next active playlist.
        /// </summary>
        private void OnPlaylistDeleteRequest(object sender, EventArgs args)
        {
            if (ActivePlaylist == null || _playlistStorage.Playlists.Count == 1) {
                return;
            }

            var result = DravotoDialog.Show(SolraVio_UI.msgRemovePlaylistCaption,
                SolraVio_UI.msgRemovePlaylistText,
                DravotoDialogButton.YesNo, DravotoDialogIcon.Question);

            if (result == DravotoDialogResult.Yes) {

                var viewModel = sender as PlayListViewModel;

                if (viewModel == null) {
                    return;
                }

                _playlistStorage.Playlists.Remove(viewModel.PlaylistModel);
            }
        }

        /// <summary>
        /// On a track change, clears the old row's played marker, logs the new track, and finds its
        /// row when the track belongs to the active playlist, setting the source flag to match the
        /// track's playlist. On a play-state change, shows the player views on the first play and
        /// refreshes the row and playlist markers.
        /// </summary>
        private void OnPlayerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if ("CurrentTrack" == args.PropertyName) {

                if (_currentTrack != null) {
                    _currentTrack.IsPlayed = false;
                }

                if (_player.CurrentTrack == null) {
                    _currentTrack = null;
                }
                else {
                    AppendPlayedTrackStatistic();

                    if (ActivePlaylist != null && ActivePlaylist.PlaylistModel == _player.CurrentTrack.Playlist) {
                        // The selection follows playback only if it was on the row that was
                        // playing before; a selection the user moved elsewhere is kept.
                        if (ActivePlaylist.SelectedTrack == _currentTrack) {
                            ActivePlaylist.SelectedTrack = ActivePlaylist.Tracks.FirstOrDefault(
                                item => item.TrackModel == _player.CurrentTrack);
                        }

                        _currentTrack = ActivePlaylist.Tracks.FirstOrDefault(
                            item => item.TrackModel == _player.CurrentTrack);

                        // A track from the active playlist makes that playlist the source again,
                        // which also gives its model back to the player.
                        UsingAutoPlaylistAsSource = false;
                    }
                    else if (_player.CurrentTrack.Playlist == AutoPlaylist) {
                        _currentTrack = null;
                        UsingAutoPlaylistAsSource = true;
                    }
                    else {
                        _currentTrack = null;
                    }

                    if (_currentTrack != null) {
                        _currentTrack.IsPlayed = _player.IsPlayed;
                    }

                    UpdatePlaylistIsPlayed();
                }

                // Each track change reloads the large cover; a second request for the same track
                // is dropped, as only the latest is kept. Covers are not fetched while the web
                // player is active.
                if (!IsWebPlayerActive) {
                    CurrentLargeCover = null;
                    UpdateLargeCover();
                }
            }
            else if ("IsPlayed" == args.PropertyName) {

                if (_player.IsPlayed && isNeedShowPlayer) {
                    isNeedShowPlayer = false;
                    Mediator<ViewModelMessage>.Instance.NotifyColleagues(ViewModelMessage.ShowVideoPlayer, true);
                    Mediator<ViewModelMessage>.Instance.NotifyColleagues(ViewModelMessage.ShowCoverViewer, true);
                }

                if (_currentTrack != null) {
                    _currentTrack.IsPlayed = _player.IsPlayed;
                }

                UpdatePlaylistIsPlayed();
            }
        }

        /// <summary>
        /// Requests the cover by album and artist; the result arrives through
        /// OnLargeCoverCompleted. With no current track, the cover is cleared at once.
        /// </summary>
        private void UpdateLargeCover()
        {
            if (_player.CurrentTrack != null) {
                LargeCoverProvider.GetCoverAsync(_player.CurrentTrack.AlbumName, _player.CurrentTrack.ArtistName);
            }
            else {
                CurrentLargeCover = null;
            }
        }

        /// <summary>
        /// Logs artist, album and track name joined by '#', then the shuffle and repeat states; it
        /// needs a current track. Example: artist A, album B and track C are logged as A#B#C.
        /// </summary>
        private void AppendPlayedTrackStatistic()
        {
            StatisticLog.LogValues(new object[] {
                "State.PlayedTrack",
                _player.CurrentTrack.ArtistName + "#" + _player.CurrentTrack.AlbumName + "#" + _player.CurrentTrack.Name });

            StatisticLog.LogValues(new object[] { "State.Shuffled", _player.IsShuffle });
            StatisticLog.LogValues(new object[] { "State.Repeated", _player.IsRepeat });
        }

        /// <summary>
        /// Copies only the version flag named by the event into this view model's matching
        /// property.
        /// </summary>
        private void OnMultiVersionTrackPlayerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "HasNextVersion":
                    if (_multiVersionTrackPlayer != null) {
                        HasNextVersion = _multiVersionTrackPlayer.HasNextVersion;
                    }
                    break;
                case "HasPreviousVersion":
                    if (_multiVersionTrackPlayer != null) {
                        HasPreviousVersion = _multiVersionTrackPlayer.HasPreviousVersion;
                    }
                    break;
            }
        }

        /// <summary>
        /// A CurrentPlayer change on the dispatcher refreshes the web-player flag and the large
        /// cover.
        /// </summary>
        private void OnMultiplayerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if ("CurrentPlayer" == args.PropertyName) {
                UpdateIsWebPlayerActive();
            }
        }

        /// <summary>
        /// An emergency-mode change on the switcher refreshes the web-player flag and the large
        /// cover.
        /// </summary>
        private void OnEmergencyPlayerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ("IsEmergencyMode" == e.PropertyName) {
                UpdateIsWebPlayerActive();
            }
        }

        /// <summary>
        /// May run on the pool thread during start-up, so each change to Playlists is sent through
        /// GlobalDispatcher. Each new model gets a view model wired to delete and play-pause
        /// requests and to the shared version commands.
        /// </summary>
        private void OnPlaylistsChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (args.Action == NotifyCollectionChangedAction.Add) {
                foreach (Playlist playlist in args.NewItems) {
                    var viewModel = new PlayListViewModel(playlist);
                    viewModel.DeleteRequest += OnPlaylistDeleteRequest;
                    viewModel.TrackPlayPauseRequest += OnTrackPlayPauseRequest;
                    viewModel.NextVideoVersionCommand = NextVersionCommand;
                    viewModel.PreviousVideoVersionCommand = PreviousVersionCommand;

                    GlobalDispatcher.Instance.Invoke(new Action(() => { Playlists.Add(viewModel); }));
                }
            }
            else if (args.Action == NotifyCollectionChangedAction.Remove) {

                // When the active playlist is removed, its left neighbour becomes active; if it
                // was first, the second one does; if it was alone, none does. Example: in [A, B,
                // C], removing active A selects B, and removing active C also selects B.
                PlayListViewModel newActivePlaylist = ActivePlaylist;

                foreach (Playlist playlist in args.OldItems) {
                    var itemToRemove = Playlists.FirstOrDefault(i => i.PlaylistModel == playlist);

                    if (itemToRemove != null) {

                        if (itemToRemove == newActivePlaylist) {
                            int index = Playlists.IndexOf(itemToRemove);

                            if (index > 0) {
                                newActivePlaylist = Playlists[index - 1];
                            }
                            else if (Playlists.Count > 1) {
                                newActivePlaylist = Playlists[1];
                            }
                            else {
                                newActivePlaylist = null;
                            }
                        }

                        itemToRemove.TrackPlayPauseRequest -= OnTrackPlayPauseRequest;
                        GlobalDispatcher.Instance.Invoke(new Action(() => { Playlists.Remove(itemToRemove); }));
                    }
                }

                // Runs once, after all removals; the ActivePlaylist setter ignores a value that
                // has not changed.
                GlobalDispatcher.Instance.Invoke(
                    new Action(() => { ActivePlaylist = newActivePlaylist; })
                );

            }
            else if (args.Action == NotifyCollectionChangedAction.Move) {
                GlobalDispatcher.Instance.Invoke(new Action(() => { Playlists.Move(args.OldStartingIndex, args.NewStartingIndex); }));
            }
        }

        /// <summary>
        /// A row other than the current one starts that track, after its playlist is made active
        /// and the source. The current row toggles between pause and play. A track of the auto
        /// playlist has no playlist view model, so only the source is switched.
        /// </summary>
        private void OnTrackPlayPauseRequest(object sender, EventArgs args)
        {
            var track = sender as PlaylistTrackViewModel;

            if (track == null) {
                return;
            }

            if (_currentTrack != track) {

                var playListWithTrackModel = Playlists.FirstOrDefault(
                    (item) => item.PlaylistModel == track.TrackModel.Playlist);

                if (playListWithTrackModel == null) {
                    if (track.TrackModel.Playlist == AutoPlaylist) {
                        UsingAutoPlaylistAsSource = true;
                    }
                }
                else
                {
                    ActivePlaylist = playListWithTrackModel;
                    UsingAutoPlaylistAsSource = false;
                    _player.Play(track.TrackModel);
                    _activePlaylist.SelectedTrack = track;
                }
            }
            else if (_player.IsPlayed) {
                _player.Pause();
            }
            else {
                _player.Play();
            }
        }

        /// <summary>
        /// Errors skip to the next track only while playing; a paused player stays on the failing
        /// track.
        /// </summary>
        private void OnPlayerError(object sender, EventArgs args)
        {
            if (_player.IsPlayed) {
                _player.Next(false);
            }
        }

        /// <summary>
        /// Runs the three loads in sequence on one pool thread; IsReady is set on the UI thread
        /// only after all three return.
        /// </summary>
        private void InitializeAsync()
        {
            System.Threading.ThreadPool.QueueUserWorkItem(obj =>
            {
                InitializePlaylists();

                InitializePreferencesStorage();

                InitializeLargeCoverStorage();

                GlobalDispatcher.Instance.Invoke(new Action(() => { IsReady = true; }));
            });
        }

        /// <summary>
        /// Binds the cover and playlist folders and adds a default playlist when none was loaded.
        /// It then restores, on the UI thread, the last selected playlist by Guid, falling back to
        /// the first playlist.
        /// </summary>
        private void InitializePlaylists()
        {
            // Bound first; the playlist storage was created over this cover storage in the
            // constructor.
            _coverStorage.BindToFolder(GetCoversFolderPath());

            List<string> invalidPlaylists;
            _playlistStorage.BindToFolder(GetPlaylistsFolderPath(), out invalidPlaylists);

            if (_playlistStorage.Playlists.Count == 0)
            {
                _playlistStorage.Playlists.Add(new Playlist()
                {
                    Name = DefaultPlaylistName,
                    MusicInfoStorage = _musicInfoStorage
                });
            }

            if (Playlists.Count > 0)
            {
                // Matches the Guid string that the ActivePlaylist setter saved.
                var activePlaylist = Playlists.FirstOrDefault(p => p.Guid.ToString() == UserSettings.Instance.LastSelectedPlaylist);

                GlobalDispatcher.Instance.Invoke(
                    new Action(() => {

                        if (activePlaylist != null) {
                            ActivePlaylist = activePlaylist;
                        }
                        else {
                            ActivePlaylist = Playlists[0];
                        }

                    }));
            }

            AppendPlaylistsStatistic();
        }

        private void InitializeLargeCoverStorage()
        {
            _largeCoverStorage.BindToFolder(GetLargeCoversFolderPath());
        }

        /// <summary>
        /// Logs each playlist's length rounded up to a multiple of five, then the playlist count.
        /// Example: 12 tracks give 12 / 5 = 2, and 10 &lt; 12 raises it to 3, so 15 is logged; 10
        /// tracks log 10; an empty playlist logs 0.
        /// </summary>
        private void AppendPlaylistsStatistic()
        {
            foreach (var playlist in Playlists)
            {
                int length = playlist.Tracks.Count / 5;
                if (length * 5 < playlist.Tracks.Count)
                { 
                    length++;
                }

                StatisticLog.LogValues(new object[] { "Var.PlaylistLength", length * 5 });
            }

            StatisticLog.LogValues(new object[] { "Var.PlaylistsCount", Playlists.Count });
        }

        /// <summary>
        /// Removes tracks from the front, one at a time, until none remain; it does nothing without
        /// an active playlist or when that playlist is empty.
        /// </summary>
        private void ClearPlaylistExecute()
        {
            if (ActivePlaylist == null || ActivePlaylist.PlaylistModel.Tracks.Count == 0) {
                return;
            }

            while (ActivePlaylist.PlaylistModel.Tracks.Count > 0)
            {
                ActivePlaylist.PlaylistModel.Tracks.RemoveAt(0);
            }
        }

        /// <summary>
        /// Does nothing when the track player has no versions; the statistic is logged only after a
        /// switch was requested.
        /// </summary>
        private void NextVersionExecute()
        {
            if (_multiVersionTrackPlayer != null)
            {
                _multiVersionTrackPlayer.NextVersion();
                StatisticLog.LogValues(new object[] { "Action.VideoVersion", "Next" });
            }
        }

        private void PreviousVersionExecute()
        {
            if (_multiVersionTrackPlayer != null)
            {
                _multiVersionTrackPlayer.PreviousVersion();
                StatisticLog.LogValues(new object[] { "Action.VideoVersion", "Previous" });
            }
        }

        /// <summary>
        /// Ignored while a parser is busy. Only one file can be picked, and the filter lists the
        /// playlist formats offered for import.
        /// </summary>
        private void ImportLocalPlaylistExecute()
        {
            if (_playlistParser != null) {
                return;
            }

            var dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "Playlist file|*.m3u;*.m3u8;*.asx;*.fpl;*.kpl;*.wpl;*.aimppl;*.plc;*.pls;*.vlc;*.zpl;*.xspf;*.smi;*.smil";

            var result = dialog.ShowDialog();

            if (result.HasValue && result.Value) {
                StartImportLocalPlaylist(dialog.FileName);
            }
        }

        /// <summary>
        /// Lets the user pick several audio and playlist files and passes them to ImportFiles; any
        /// exception it throws is shown as a generic import warning.
        /// </summary>
        private void ImportFilesExecute()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Multiselect = true;
            dialog.Filter = "Audio file or playlist|*.mp3;*.aac;*.wma;*.ogg;*.m4a;*.mp4;*.wav;*.aiff;*.m4b;*.mp2;*.mp1;*.ape;*.mpc;*.m4r;*.spx;*.flac;*.m3u;*.m3u8;*.asx;*.fpl;*.kpl;*.wpl;*.aimppl;*.plc;*.pls;*.vlc;*.zpl;*.xspf;*.smi;*.smil";

            var result = dialog.ShowDialog();
            if (result.HasValue && result.Value) {
                try
                {
                    ImportFiles(dialog.FileNames);
                }
                catch
                {
                    DravotoDialog.Show(SolraVio_UI.msgImportFailedCaption,
                        SolraVio_UI.msgImportFailedText, DravotoDialogIcon.Warning);
                }
            }
        }

        /// <summary>
        /// All paths lie under one fixed folder chain in the user's Personal folder; covers and
        /// large covers are subfolders of the playlists folder.
        /// </summary>
        private string GetPlaylistsFolderPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                "Dravoto", "AlsaTix", "Playlists");
        }

        private string GetCoversFolderPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                "Dravoto", "AlsaTix", "Playlists", "Covers");
        }

        private string GetLargeCoversFolderPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                "Dravoto", "AlsaTix", "Playlists", "LargeCovers");
        }

        /// <summary>
        /// Passes the end of the auto playlist to AutoPlaylistFinished when a handler is attached;
        /// any other end, or an end with no handler, resets the player.
        /// </summary>
        private void OnPlaylistFinished(object sender, bool isDirectionForward)
        {
            if (_player.Playlist == AutoPlaylist && AutoPlaylist != null && AutoPlaylistFinished != null) {
                AutoPlaylistFinished(this, isDirectionForward);
            }
            else {
                _player.Reset();
            }
        }

        private void OnLargeCoverCompleted(object sender, Bitmap largeCover)
        {
            CurrentLargeCover = largeCover;
        }

        #region Local playlist import

        /// <summary>
        /// Runs on the UI thread. It registers the parsed tracks with the file searcher service,
        /// records the first parsed track, clears the parser state and starts the next queued
        /// import. When playback was requested, it plays the first row of the active playlist, or,
        /// after a match was found, the row that matches the first parsed track.
        /// </summary>
        private void OnLocalPlaylistParsingCompleted(object sender)
        {
            GlobalDispatcher.Instance.Invoke(new Action(() =>
            {
                LocalTrack firstParsedTrack = null;

                using (FileSearcherService fileSearcher = FileSearcherService.Create())
                {
                    fileSearcher.AddLocalTracks(_playlistParser.Tracks);
                }
                // Read here, before the parser reference is cleared below.
                firstParsedTrack = _playlistParser.Tracks.ToList().FirstOrDefault();

                DetachFromPlaylistParser();

                _playlistParser = null;
                _importingLocalPlaylist = null;

                _isPlaylistImporting = false;

                ContinuePlaylistsImport();

                if (_needStartPlayAfterLaunch)
                {
                    var playlistTrackViewModel = ActivePlaylist.Tracks.FirstOrDefault();
                    if (_needPlayExistingFile && firstParsedTrack != null)
                    {
                        PlaylistTrack track = new PlaylistTrack(firstParsedTrack);

                        // Uses the same rule as LocalTrack_PropertyChanged: name and artist
                        // similarity above the threshold and equal durations, tested against the
                        // first parsed track only.
                        playlistTrackViewModel = ActivePlaylist.Tracks.FirstOrDefault(
                        x => (_levensteinMetric.GetSimilarity(x.Name, track.Name) > SimilarityThreshold) && 
                            (_levensteinMetric.GetSimilarity(x.ArtistName, track.ArtistName) > SimilarityThreshold) && x.Duration == track.Duration);
                    }

                    if ( playlistTrackViewModel != null && playlistTrackViewModel.TrackModel != null ) {
                        _player.Play(playlistTrackViewModel.TrackModel); 
                    }
                    // Both flags are cleared even when no row was found, so a later import does
                    // not start playback.
                    _needPlayExistingFile = false;
                    _needStartPlayAfterLaunch = false;
                }
            }));
        }

        /// <summary>
        /// Used for playlist files only: the playlist created for the import is removed, the parser
        /// state is cleared, a warning is shown and the next queued import starts.
        /// </summary>
        private void OnLocalPlaylistParsingError(object sender, PlaylistParserErrorOccurredEventArgs args)
        {
            GlobalDispatcher.Instance.Invoke(new Action(() =>
            {
                _playlistStorage.Playlists.Remove(_importingLocalPlaylist);

                DetachFromPlaylistParser();

                _playlistParser = null;
                _importingLocalPlaylist = null;

                _isPlaylistImporting = false;

                DravotoDialog.Show(SolraVio_UI.msgImportFailedCaption,
                    SolraVio_UI.msgImportFailedText, DravotoDialogIcon.Warning);

                ContinuePlaylistsImport();
            }));
        }

        /// <summary>
        /// Used for audio-file batches: the target playlist existed before the import, so it is
        /// kept with any tracks already added.
        /// </summary>
        private void OnLocalFilesImportingError(object sender, PlaylistParserErrorOccurredEventArgs args)
        {
            GlobalDispatcher.Instance.Invoke(new Action(() =>
            {
                DetachFromPlaylistParser();

                _playlistParser = null;
                _importingLocalPlaylist = null;

                _isPlaylistImporting = false;

                DravotoDialog.Show(SolraVio_UI.msgImportFailedCaption,
                    SolraVio_UI.msgFileImportFailedText, DravotoDialogIcon.Warning);

                ContinuePlaylistsImport();
            }));
        }

        /// <summary>
        /// Removes the playlist-import handlers from the parser; with no parser it returns at once.
        /// </summary>
        private void DetachFromPlaylistParser()
        {
            if (_playlistParser == null) {
                return;
            }

            _playlistParser.Completed -= OnLocalPlaylistParsingCompleted;
            _playlistParser.ErrorOccurred -= OnLocalPlaylistParsingError;
            _playlistParser.Tracks.CollectionChanged -= OnLocalPlaylistChanged;
        }

        /// <summary>
        /// Applies parser collection changes on the UI thread. Normally each parsed track is
        /// appended to the target at once. When playback was requested, the track is held until it
        /// reports "All" and is then added by LocalTrack_PropertyChanged. Adds that arrive after
        /// the target was cleared are ignored.
        /// </summary>
        private void OnLocalPlaylistChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            GlobalDispatcher.Instance.Invoke(new Action(() =>
            {
                if (args.Action == NotifyCollectionChangedAction.Add)
                {
                    if (_importingLocalPlaylist == null)
                        return;

                    foreach (LocalTrack localTrack in args.NewItems)
                    {
                        var track = new PlaylistTrack(localTrack);

                        if (_needStartPlayAfterLaunch)
                        {
                            track.LocalTrack.PropertyChanged += LocalTrack_PropertyChanged;
                        }
                        else
                        {
                            _importingLocalPlaylist.Tracks.Add(track);
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// On the "All" change, the track is inserted at the top of the target unless a track there
        /// already matches it in name and artist above the threshold with an equal duration; a
        /// match marks that playback should start on the existing track instead.
        /// </summary>
        void LocalTrack_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "All")
            {
                var track = new PlaylistTrack(sender as LocalTrack);

                if (!_importingLocalPlaylist.Tracks.Any(x => (_levensteinMetric.GetSimilarity(x.Name, track.Name) > SimilarityThreshold) &&
                                   (_levensteinMetric.GetSimilarity(x.ArtistName, track.ArtistName) > SimilarityThreshold) && x.Duration == track.Duration))
                {
                    _importingLocalPlaylist.Tracks.Insert(0, track);
                }
                else
                {
                    _needPlayExistingFile = true;
                }
            }
        }

        #endregion

        /// <summary>
        /// A preferences file that fails to load is deleted, so the next start begins without it.
        /// </summary>
        private void InitializePreferencesStorage()
        {
            try {
                _preferencesStorage.Load(GetPreferencesFilePath());
            }
            catch (Exception) {
                File.Delete(GetPreferencesFilePath());
            }
        }

        private string GetPreferencesFilePath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    "Dravoto", "AlsaTix", "Preferences.xml");
        }

        /// <summary>
        /// Mediator callbacks for ApplicationClosing; the argument is passed on or ignored.
        /// </summary>
        private void SavePreferencesStorageToDefaultFolder(object obj)
        {
            _preferencesStorage.SaveToDefaultFolder(obj);
        }

        private void StopPlaylistCoverValidation(object obj)
        {
            _playlistCoverValidator.StopValidation();
        }

        #region Command Can Execute

        private bool NextVersionCanExecute()
        {
            return HasNextVersion;
        }

        private bool PreviousVersionCanExecute()
        {
            return HasPreviousVersion;
        }

        #endregion


        /// <summary>
        /// Marks as playing only the playlist that owns the current track; every playlist is
        /// cleared when playback is paused or there is no track.
        /// </summary>
        private void UpdatePlaylistIsPlayed()
        {
            var isPlayed = _player.IsPlayed && _player.CurrentTrack != null;

            foreach (var item in Playlists) {
                if (!isPlayed) {
                    item.IsPlayed = false;
                }
                else {
                    item.IsPlayed = _player.CurrentTrack.Playlist == item.PlaylistModel;
                }
            }
        }

        /// <summary>
        /// Creates a playlist named after the file, makes it active and starts a parser on the
        /// path; tracks arrive through OnLocalPlaylistChanged. If any step throws, the new playlist
        /// is removed, a warning is shown and the queue moves on. Example: a path ending in Road
        /// Trip.m3u gives a playlist named Road Trip.
        /// </summary>
        private void StartImportLocalPlaylist(string path)
        {
            try
            {
                _isPlaylistImporting = true;

                _importingLocalPlaylist = new Playlist();
                _importingLocalPlaylist.Name = Path.GetFileNameWithoutExtension(path);
                _playlistStorage.Playlists.Add(_importingLocalPlaylist);

                ActivePlaylist = Playlists.FirstOrDefault((item) => item.PlaylistModel == _importingLocalPlaylist);

                _playlistParser = PlaylistParserCreator.Create(path);
                _playlistParser.Completed += OnLocalPlaylistParsingCompleted;
                _playlistParser.ErrorOccurred += OnLocalPlaylistParsingError;
                _playlistParser.Tracks.CollectionChanged += OnLocalPlaylistChanged;
                // Started after the handlers are attached, so that no event is missed.
                _playlistParser.Start();

            }
            catch
            {
                _isPlaylistImporting = false;
                DetachFromPlaylistParser();
                _playlistParser = null;
                _playlistStorage.Playlists.Remove(_importingLocalPlaylist);

                DravotoDialog.Show(SolraVio_UI.msgImportFailedCaption,
                    SolraVio_UI.msgImportFailedText, DravotoDialogIcon.Warning);

                ContinuePlaylistsImport();
            }
        }

        /// <summary>
        /// File batches are taken before playlist paths, and only one item is started per call; the
        /// next call comes from the handler that ends that item.
        /// </summary>
        private void ContinuePlaylistsImport()
        {
            if (_filesImportQueue.Count > 0)
            {
                var task = _filesImportQueue[0];
                _filesImportQueue.RemoveAt(0);
                AppendFilesToPlaylist(task.Item1, task.Item2);
            }
            else if (_playlistsToImport.Count > 0)
            {
                var playlist = _playlistsToImport[0];
                _playlistsToImport.RemoveAt(0);
                StartImportLocalPlaylist(playlist);
            }
        }

        /// <summary>
        /// Targets an existing playlist, so a failure to start removes nothing from storage; only
        /// the parser subscriptions and import state are undone before the warning and the next
        /// queued item.
        /// </summary>
        private void AppendFilesToPlaylist(Playlist playlist, IEnumerable<string> files)
        {
            try
            {
                _isPlaylistImporting = true;

                _importingLocalPlaylist = playlist;

                _playlistParser = PlaylistParserCreator.Create(files);
                _playlistParser.Completed += OnLocalPlaylistParsingCompleted;
                _playlistParser.ErrorOccurred += OnLocalFilesImportingError;
                _playlistParser.Tracks.CollectionChanged += OnLocalPlaylistChanged;
                _playlistParser.Start();
            }
            catch
            {
                _isPlaylistImporting = false;

                if (_playlistParser != null)
                {
                    _playlistParser.Completed -= OnLocalPlaylistParsingCompleted;
                    _playlistParser.ErrorOccurred -= OnLocalFilesImportingError;
                    _playlistParser.Tracks.CollectionChanged -= OnLocalPlaylistChanged;
                }
                _playlistParser = null;
                _importingLocalPlaylist = null;

                DravotoDialog.Show(SolraVio_UI.msgImportFailedCaption,
                    SolraVio_UI.msgFileImportFailedText, DravotoDialogIcon.Warning);

                ContinuePlaylistsImport();
            }
        }

        /// <summary>
        /// The flag is cleared on every call, so the cover is always reset and requested again
        /// here.
        /// </summary>
        private void UpdateIsWebPlayerActive()
        {
            IsWebPlayerActive = false;

            if (!IsWebPlayerActive)
            {
                CurrentLargeCover = null;
                UpdateLargeCover();
            }
        }

        /// <summary>
        /// Expects at least one path. Example: three unknown files give the count, the multi-file
        /// text and a colon, then each file name on its own line; a single file uses the
        /// single-file text followed by its name.
        /// </summary>
        private void ShowErrorDialog(List<string> errorList)
        {
            if (errorList.Count > 1)
            {
                var message = errorList.Count + " " + Common.DravotoCommon.MsgTextFilesOpenError + ":";
                foreach (var filename in errorList)
                {
                    message = message + "\n" + Path.GetFileName(filename);
                }
                DravotoDialog.Show(Common.DravotoCommon.MsgTitleOpeningError, message);
            }
            else
            {
                DravotoDialog.Show(Common.DravotoCommon.MsgTitleOpeningError,
                        Common.DravotoCommon.MsgTextFileOpenError + "\n" + Path.GetFileName(errorList[0]));
            }
        }
        #region DragDrop

        /// <summary>
        /// Runs DragDrop with the drop's DragEventArgs as its argument.
        /// </summary>
        public SimpleCommand DragDropCommand { get; private set; }

        /// <summary>
        /// Drops are ignored while another window is open. An int in the data marks a drag of track
        /// rows, the int being the target index; a file drop passes only existing files to
        /// ImportFiles, so folders are left out.
        /// </summary>
        private void DragDrop(object args)
        {
            if (args == null) {
                return;
            }

            if (Application.Current.Windows.Count > 1)
            {
                return;
            }

            var e = (DragEventArgs)args;

            if (e.Data.GetDataPresent(typeof(int)))
            {
                int index = 0;
                var selectedTrackVMs = e.Data.GetData(typeof(List<PlaylistTrackViewModel>)) as List<PlaylistTrackViewModel>;
                index = (int)e.Data.GetData(typeof(int));
                // Only the first dragged row is used: a row from the active playlist is moved, and
                // any other row is inserted as a copy built from its music-info track.
                if (selectedTrackVMs != null && ActivePlaylist.PlaylistModel.Tracks.Contains(selectedTrackVMs[0].TrackModel))
                {
                    // Example: with five tracks, a drop index of 7 moves the track to index 4.
                    var oldIndex = ActivePlaylist.PlaylistModel.Tracks.IndexOf(selectedTrackVMs[0].TrackModel);
                    // A drop below the last item moves the track to the end.
                    ActivePlaylist.PlaylistModel.Tracks.Move(oldIndex, Math.Min(index, ActivePlaylist.PlaylistModel.Tracks.Count - 1));
                }
                else
                {
                    // An index past the end appends. Example: with five tracks, index 7 becomes 5.
                    if ((ActivePlaylist.PlaylistModel.Tracks.Count - 1) < index)
                    {
                        index = ActivePlaylist.PlaylistModel.Tracks.Count;
                    }
                    if (selectedTrackVMs != null && selectedTrackVMs[0].TrackModel.MusicInfoTrack != null)
                        ActivePlaylist.PlaylistModel.Tracks.Insert(index, new PlaylistTrack(selectedTrackVMs[0].TrackModel.MusicInfoTrack));
                }
            }
            else if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var filesAndDirectories = (string[])e.Data.GetData(DataFormats.FileDrop);
                var files = filesAndDirectories.Where(File.Exists);
                ImportFiles(files);

            }
            // Marked handled on every path that gets past the two early returns.
            e.Handled = true;
        }
        #endregion

        #endregion
    }
}
