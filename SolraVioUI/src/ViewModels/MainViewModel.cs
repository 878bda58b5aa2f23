/*
 * Drives the main window. It runs music searches through a Searcher and turns the Album, Artist
 * and Track objects the searcher raises into view models. These are handed to the window's
 * dispatcher and added to bound collections, together with a total count for each kind. A search
 * can be narrowed to one artist or album, shown as removable chips, and each run is recorded in a
 * query history that back and forward commands walk. Playing from the results fills the player's
 * auto playlist, and the flags _allowFillPlaylist, _allowCollectionActivation and
 * _needPlayNewlyFoundTrack carry that state between the play handlers, the result handlers and the
 * player callbacks. The class also filters typed suggestions, checks for updates on a
 * BackgroundWorker and shows an update window once the main window has loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Common;
using Common.Commands;
using Common.DravotoUpdateWindow;
using Common.Interfaces;
using Common.Mediator;
using Common.Models;
using Common.Services;
using Common.Services.ContentProcessing;
using Common.Tools;
using Common.ViewModels;
using FmUpdater;
using SolraVio.Miscellaneous;
using SolraVio.Models;
using SolraVio.Models.MusicInfo;
using SolraVio.Playback;
using SolraVio.Playback.Playlists;
using SolraVio.Tools;
using SolraVio.UI.Enums;
using SolraVio.UI.PlaylistSyncUtils;
using SolraVio.UI.Views;
using NLog;
using SolraVio.UI.Resx;
using SimMetricsApi = SimMetrics.Net.API;
using SimMetricsMetricUtilities = SimMetrics.Net.Metric;


namespace SolraVio.UI.ViewModels
{
    /// <summary>
    /// Handlers fed by the searcher pass their work to the view's Dispatcher before they touch
    /// bound collections, so rows and summary counts are changed on the window thread.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        #region consts

        /// <summary>
        /// Opened by GetFlashPlayerExecute. The matching screen is requested in the constructor
        /// only when no flash player is reported.
        /// </summary>
        const string AdobeFlashPlayerInstallerUrl = "http://download.macromedia.com/get/flashplayer/current/licensing/win/install_flash_player_16_plugin.msi";
        /// <summary>
        /// Remote source the constructor reads update settings from. Only the Start_Product_Update
        /// entry of those settings is read later, in WindowIsLoaded.
        /// </summary>
        const string WebSettingsUrl = "https://settings.example/api/v1/update/norbetra";
     

        #endregion

        #region fields

        /// <summary>
        /// Used only as the owner passed to the update window presenter. Other code here reaches
        /// the window through ViewRegistry.
        /// </summary>
        SolraVio.UI.Views.MainView _mainView;
        private readonly ApplicationSettings _applicationSettings;    
        /// <summary>
        /// Built once in the constructor from remote or bundled content.
        /// </summary>
        private readonly IWebSettings _webSettings;

        ICommand _showAboutCommand;
        ICommand _exitCommand;

        ICommand _searchCommand;
        ICommand _clearSearchCommand;

        ICommand _moreAlbumsCommand;
        ICommand _moreTracksCommand;
        ICommand _moreArtistsCommand;

        ICommand _lastFixedChunkClearCommand;
        ICommand _clearAllChunksCommand;
        ICommand _removeAlbumChunkCommand;
        ICommand _clearSubSearchTextCommand;

        ICommand _downloadNewVersionCommand;
        ICommand _openHistoryLinkCommand;

        ICommand _previousSearchCommand;
        ICommand _nextSearchCommand;

        ICommand _suggestCommand;

        ICommand _windowLoadedCommand;

        /// <summary>
        /// Backs SearchText. StartSearch builds the highlight words from this field, while the
        /// searcher is given the SearchText property.
        /// </summary>
        string _searchText;
        // The text the last search from the box ran; no suggestions are shown for it until the
        // box's text changes.
        string _searchedText;
        /// <summary>
        /// One shared collection is handed to every album, artist and track view model, so
        /// refilling it in StartSearch changes highlighting on all rows at once.
        /// _suggestionsToHighlight is shared with every SuggestionViewModel in the same way.
        /// </summary>
        ObservableCollection<string> _wordsToHighlight;
        ObservableCollection<string> _suggestionsToHighlight;
        bool _needsHighlightInSuggestions;

        /// <summary>
        /// _isCommonSearchBusy covers a whole new search. The other three each cover a request for
        /// more items of one kind, and the matching searcher completion event clears each of them.
        /// </summary>
        bool _isCommonSearchBusy, _isMoreTracksBusy, _isMoreAlbumsBusy, _isMoreArtistsBusy;
        bool _isHomePageShown;

        /// <summary>
        /// Each flag is true only while no common search runs and the total reported for that kind
        /// is larger than the number of rows already loaded.
        /// </summary>
        bool _hasMoreTracks, _hasMoreAlbums, _hasMoreArtists;
        bool _hasSearchResults;

        CollectionKind _activeCollection;

        /// <summary>
        /// One storage instance is shared by the info loader, the storage observer, the searcher
        /// and the player, all of which are built in the constructor.
        /// </summary>
        Models.MusicInfo.Storage _musicInfoStorage;
        Models.MusicInfo.StorageObserver _storageObserver;

        SyncManager _syncManager;

        AdditionalInfoLoader _additionalInfoLoader;
        CoverDownloadManager _coverDownloadManager;

        /// <summary>
        /// Built with a null argument. SuggestCommand calls its GetSuggestions, and the results
        /// come back only through its SuggestionsUpdated event, which the constructor wires.
        /// </summary>
        LastfmSuggestor _suggestor = new LastfmSuggestor(null);
        /// <summary>
        /// Two track suggestions count as the same when both their artist names and their track
        /// names score above this on the Levenstein metric, which runs from 0 to 1. For example,
        /// "Yesterday" and "Yesterdays" are one edit apart over ten letters: 1 - 1/10 = 0.9, which
        /// is above 0.79.
        /// </summary>
        const double SimilarityThreshold = 0.79;
        SimMetricsApi.AbstractStringMetric _levensteinMetric = new SimMetricsMetricUtilities.Levenstein();

        Searcher _searcher;
        /// <summary>
        /// Back and forward stack of searches. StartSearch appends to it. The previous and next
        /// commands replay entries with appendToHistory set to false, so walking the history does
        /// not push new entries.
        /// </summary>
        SearchQueryHistory _searchQueryHistory;

        /// <summary>
        /// Scope of the current search. StartSearch tests the artist before the album, so the
        /// artist wins if both are set. StartSearchInArtist and StartSearchInAlbum clear the other
        /// field before they search.
        /// </summary>
        Artist _artistToSearchIn;
        Album _albumToSearchIn;
        /// <summary>
        /// The result row whose track the player is playing from the auto playlist.
        /// OnPlayerPropertyChanged keeps this field and its IsPlayed mark in step with the player.
        /// </summary>
        TrackViewModel _autoPlayedTrack;
        TrackViewModel _selectedTrack;
        AlbumViewModel _selectedAlbum;

        AccountViewModel _accountViewModel;
        SocialButtonsViewModel _socialButtonsViewModel;

        /// <summary>
        /// When true, each track found is also appended to the player's auto playlist. StartSearch
        /// clears it, and the play handlers set it again after starting their search.
        /// </summary>
        bool _allowFillPlaylist;
        /// <summary>
        /// Lets the first result of a search choose the visible tab. The ActiveCollection setter
        /// clears it, so later results of other kinds do not switch tabs.
        /// </summary>
        bool _allowCollectionActivation;
        /// <summary>
        /// Asks UpdateTrackSearchResult to start the next auto playlist track it appends, once. It
        /// is cleared when that track plays or when the player reports a non-null current track.
        /// </summary>
        bool _needPlayNewlyFoundTrack;

        #endregion


        #region common view properties

        public SocialButtonsViewModel SocialButtonsViewModel
        {
            get
            {
                return _socialButtonsViewModel;
            }
            set
            {
                if (_socialButtonsViewModel == value)
                    return;
                _socialButtonsViewModel = value;
                OnPropertyChanged("SocialButtonsViewModel");
            }
        }
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                if (_searchText == value)
                    return;

                _searchText = value;
                // Any edit clears _searchedText, so SuggestionsUpdated shows suggestions again for
                // the new text.
                _searchedText = null;

                // Cleared on every change. It is refilled from the new text only when
                // _needsHighlightInSuggestions is set.
                _suggestionsToHighlight.Clear();

                if (_needsHighlightInSuggestions)
                {
                    foreach (var word in ExtractWordsToHighlight(_searchText))
                        _suggestionsToHighlight.Add((string)word);
                }

                OnPropertyChanged("SearchText");
            }
        }

        public CollectionKind ActiveCollection
        {
            get { return _activeCollection; }
            set
            {
                // The equality check also ends the echo. The mediator message raised below reaches
                // OnActiveCollectionChanged, which sets the same value back and so returns here at
                // once.
                if (value == _activeCollection)
                    return;

                _activeCollection = value;
                // Any change of tab, whether made by a result or by the user, stops later results
                // from choosing the tab for this search.
                _allowCollectionActivation = false;
                OnPropertyChanged("ActiveCollection");
                Mediator<ViewModelMessage>.Instance.NotifyColleagues(ViewModelMessage.ActiveCollectionChanged, value);
            }
        }

        bool _showUpdateScreen;



        public bool ShowUpdateScreen
        {
            get { return _showUpdateScreen; }
            set
            {
                // There is no equality check. Every set raises both properties, because
                // ShowAdobeFlashPlayerScreen depends on this one.
                _showUpdateScreen = value;
                OnPropertyChanged("ShowUpdateScreen");
                OnPropertyChanged("ShowAdobeFlashPlayerScreen");
            }
        }

        bool _showAdobeFlashPlayerScreen;
        public bool ShowAdobeFlashPlayerScreen
        {
            get
            {
                // The update screen takes precedence. The flash player screen comes back when
                // ShowUpdateScreen goes false, provided its own flag is still set.
                return _showAdobeFlashPlayerScreen && !ShowUpdateScreen;
            }
            set
            {
                _showAdobeFlashPlayerScreen = value;
                OnPropertyChanged("ShowAdobeFlashPlayerScreen");
            }
        }

        string _currentVersion;
        string _newVersion;
        string _latestReleaseDate;

        public string CurrentVersion
        {
            get
            {
                return _currentVersion;
            }
            set
            {
                if (_currentVersion == value)
                    return;
                _currentVersion = value;
                OnPropertyChanged("CurrentVersion");
            }
        }

        public string NewVersion
        {
            get
            {
                return _newVersion;
            }
            set
            {
                if (_newVersion == value)
                    return;
                _newVersion = value;
                OnPropertyChanged("NewVersion");
            }
        }

        public string LatestReleaseDate
        {
            get { return _latestReleaseDate; }
            set
            {
                if (_latestReleaseDate == value)
                    return;
                _latestReleaseDate = value;
                OnPropertyChanged("LatestReleaseDate");
            }
        }
        /// <summary>
        /// Created in the constructor with the shared storage. Search tracks go into its
        /// AutoPlaylist, and the play handlers drive its PlayerControlViewModel.
        /// </summary>
        public PlayerViewModel PlayerViewModel { get; private set; }

        /// <summary>
        /// Summary rows, at most one per result kind. The Update...TotalEntryCount methods keep
        /// them in the order Track, Album, Artist.
        /// </summary>
        public ObservableCollection<SearchResultViewModel> SearchResults { get; private set; }

        public ObservableCollection<AlbumViewModel> Albums { get; private set; }
        public ObservableCollection<ArtistViewModel> Artists { get; private set; }
        public ObservableCollection<TrackViewModel> Tracks { get; private set; }
        public ObservableCollection<ViewModelBase> Downloads { get; private set; }
        /// <summary>
        /// Chips for the search scope: none, one for an artist, or two (artist, then album) for an
        /// album.
        /// </summary>
        public ObservableCollection<ChunkInfo> SubSearchChunks { get; private set; }
        public TrackViewModel SelectedTrack
        {
            get { return _selectedTrack; }
            set
            {
                if (_selectedTrack == value)
                    return;

                _selectedTrack = value;

                // Selecting a search row announces SelectionInSearchResaults. Setting null raises
                // no message, which lets SelectionLost clear both selections without starting a
                // new exchange.
                if (_selectedTrack != null)
                    Mediator<ViewModelMessage>.Instance.NotifyColleagues(ViewModelMessage.SelectionInSearchResaults, null);

                OnPropertyChanged("SelectedTrack");
            }
        }
        public AlbumViewModel SelectedAlbum
        {
            get { return _selectedAlbum; }
            set
            {
                if (_selectedAlbum == value)
                    return;

                _selectedAlbum = value;

                if (_selectedAlbum != null)
                    Mediator<ViewModelMessage>.Instance.NotifyColleagues(ViewModelMessage.SelectionInSearchResaults, null);

                OnPropertyChanged("SelectedAlbum");
            }
        }


        public AccountViewModel AccountViewModel
        {
            get { return _accountViewModel; }
            private set
            {
                if (_accountViewModel == value)
                    return;

                _accountViewModel = value;

                OnPropertyChanged("AccountViewModel");
            }
        }

        public bool IsCommonSearchBusy
        {
            get { return _isCommonSearchBusy; }
            private set
            {
                if (_isCommonSearchBusy == value)
                    return;

                // Setting busy forces all three HasMore flags to false. Clearing it recomputes
                // them from the totals and the row counts.
                _isCommonSearchBusy = value;

                // we need it because data in collections are loaded by chunks
                UpdateHasMoreTracks();
                UpdateHasMoreAlbums();
                UpdateHasMoreArtists();
                OnPropertyChanged("IsCommonSearchBusy");
            }
        }

        public bool IsMoreArtistsBusy
        {
            get { return _isMoreArtistsBusy; }
            private set
            {
                if (_isMoreArtistsBusy == value)
                    return;

                _isMoreArtistsBusy = value;
                OnPropertyChanged("IsMoreArtistsBusy");
            }
        }

        public bool IsMoreAlbumsBusy
        {
            get { return _isMoreAlbumsBusy; }
            private set
            {
                if (_isMoreAlbumsBusy == value)
                    return;

                _isMoreAlbumsBusy = value;
                OnPropertyChanged("IsMoreAlbumsBusy");
            }
        }

        public bool IsMoreTracksBusy
        {
            get { return _isMoreTracksBusy; }
            private set
            {
                if (_isMoreTracksBusy == value)
                    return;

                _isMoreTracksBusy = value;
                OnPropertyChanged("IsMoreTracksBusy");
            }
        }

        private static NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        public bool IsHomePageShown
        {
            get { return _isHomePageShown; }
            private set
            {
                if (_isHomePageShown == value)
                    return;

                _isHomePageShown = value;
                OnPropertyChanged("IsHomePageShown");
            }
        }

        public bool HasSearchResults
        {
            get { return _hasSearchResults; }
            set
            {
                if (_hasSearchResults == value)
                    return;

                _hasSearchResults = value;
                OnPropertyChanged("HasSearchResults");
            }
        }

        public bool HasMoreTracks
        {
            get { return _hasMoreTracks; }
            private set
            {
                if (_hasMoreTracks == value)
                    return;

                _hasMoreTracks = value;
                OnPropertyChanged("HasMoreTracks");
            }
        }

        public bool HasMoreAlbums
        {
            get { return _hasMoreAlbums; }
            private set
            {
                if (_hasMoreAlbums == value)
                    return;

                _hasMoreAlbums = value;
                OnPropertyChanged("HasMoreAlbums");
            }
        }

        public bool HasMoreArtists
        {
            get { return _hasMoreArtists; }
            private set
            {
                if (_hasMoreArtists == value)
                    return;

                _hasMoreArtists = value;
                OnPropertyChanged("HasMoreArtists");
            }
        }

        bool _hasPreviousSearch;
        public bool HasPreviousSearch
        {
            get { return _hasPreviousSearch; }
            private set
            {
                if (_hasPreviousSearch == value)
                    return;

                _hasPreviousSearch = value;
                OnPropertyChanged("HasPreviousSearch");
            }
        }

        bool _hasNextSearch;
        public bool HasNextSearch
        {
            get { return _hasNextSearch; }
            private set
            {
                if (_hasNextSearch == value)
                    return;

                _hasNextSearch = value;
                OnPropertyChanged("HasNextSearch");
            }
        }

        public ObservableCollection<SuggestionViewModel> Suggestions { get; private set; }

        public int SuggesionIndex { get; set; }

        public ICommand ShowAboutCommand
        {
            get
            {
                // Each command is created on first read and then reused, so bindings always get
                // the same instance.
                if (_showAboutCommand == null)
                {
                    _showAboutCommand = new DelegateCommand(ShowAboutExecute);
                }
                return _showAboutCommand;
            }
        }

        ICommand _getFlashPlayerCommand;
        public ICommand GetFlashPlayerCommand
        {
            get
            {
                if (_getFlashPlayerCommand == null)
                {
                    _getFlashPlayerCommand = new DelegateCommand(GetFlashPlayerExecute);
                }
                return _getFlashPlayerCommand;
            }
        }

        public ICommand ExitCommand
        {
            get {   if (_exitCommand == null)
                    {
                        _exitCommand = new DelegateCommand(ExitExecute);
                    }
                    return _exitCommand;
            }
        }

        public ICommand SearchCommand
        {
            get
            {
                if (_searchCommand == null)
                {
                    _searchCommand = new DelegateCommand<string>(SearchExecute);
                }
                return _searchCommand;
            }
        }

        public ICommand ClearSearchCommand
        {
            get
            {
                if (_clearSearchCommand == null)
                {
                    _clearSearchCommand = new DelegateCommand(ClearSearchExecute);
                }
                return _clearSearchCommand;
            }
        }

        public ICommand LastFixedChunkClearCommand
        {
            get
            {
                if (_lastFixedChunkClearCommand == null)
                {
                    _lastFixedChunkClearCommand = new DelegateCommand(LastFixedChunkClearCommandExecute);
                }
                return _lastFixedChunkClearCommand;
            }
        }

        public ICommand MoreAlbumsCommand
        {
            get
            {
                if (_moreAlbumsCommand == null)
                {
                    _moreAlbumsCommand = new DelegateCommand(MoreAlbumsCommandExecute);
                }
                return _moreAlbumsCommand;

            }
        }

        public ICommand MoreTracksCommand
        {
            get
            {
                if (_moreTracksCommand == null)
                {
                    _moreTracksCommand = new DelegateCommand(MoreTracksCommandExecute);
                }
                return _moreTracksCommand;

            }
        }

        public ICommand MoreArtistsCommand
        {
            get
            {
                if (_moreArtistsCommand == null)
                {
                    _moreArtistsCommand = new DelegateCommand(MoreArtistsCommandExecute);
                }
                return _moreArtistsCommand;

            }
        }

        public ICommand ClearAllChunksCommand
        {
            get
            {
                if (_clearAllChunksCommand == null)
                {
                    _clearAllChunksCommand = new DelegateCommand(ClearAllChunksExecute);
                }
                return _clearAllChunksCommand;

            }
        }

        public ICommand RemoveAlbumChunkCommand
        {
            get
            {
                if (_removeAlbumChunkCommand == null)
                {
                    _removeAlbumChunkCommand = new DelegateCommand(RemoveAlbumChunkExecute);
                }
                return _removeAlbumChunkCommand;

            }
        }

        public ICommand ClearSubSearchTextCommand
        {
            get
            {
                if (_clearSubSearchTextCommand == null)
                {
                    _clearSubSearchTextCommand = new DelegateCommand(ClearSubSearchSearchTextExecute);
                }
                return _clearSubSearchTextCommand;
            }
        }


        public ICommand DownloadNewVersionCommand
        {
            get
            {
                if (_downloadNewVersionCommand == null)
                {
                    _downloadNewVersionCommand = new DelegateCommand(DownloadNewVersionExecute);
                }
                return _downloadNewVersionCommand;
            }
        }

        public ICommand OpenHistoryLinkCommand
        {
            get
            {
                if (_openHistoryLinkCommand == null)
                {
                    _openHistoryLinkCommand = new DelegateCommand(OpenHistoryExecute);
                }
                return _openHistoryLinkCommand;
            }
        }

        public ICommand PreviousSearchCommand
        {
            get
            {
                if (_previousSearchCommand == null)
                {
                    _previousSearchCommand = new DelegateCommand(PreviousSearchExecute);
                }
                return _previousSearchCommand;
            }
        }

        public ICommand NextSearchCommand
        {
            get
            {
                if (_nextSearchCommand == null)
                {
                    _nextSearchCommand = new DelegateCommand(NextSearchExecute);
                }
                return _nextSearchCommand;
            }
        }

        public ICommand SuggestCommand
        {
            get
            {
                if (_suggestCommand == null)
                {
                    // The command calls the suggestor directly. Its answer arrives through the
                    // SuggestionsUpdated event, not as a return value.
                    _suggestCommand = new DelegateCommand<string>(_suggestor.GetSuggestions);
                }
                return _suggestCommand;
            }
        }

        public IEnumerable SuggestionsToHighlight
        {
            get
            {
                return _suggestionsToHighlight;
            }
        }

        public ICommand WindowLoadedCommand
        {
            get
            {
                if (_windowLoadedCommand == null)
                {
                    _windowLoadedCommand = new DelegateCommand(WindowIsLoaded);
                }
                return _windowLoadedCommand;
            }
        }

        #endregion


        #region methods

        /// <summary>
        /// Registered for SelectionInPlaylist. When a playlist row is selected, both search
        /// selections are cleared, and setting null raises no further message.
        /// </summary>
        void SelectionLost(object args)
        {
            SelectedAlbum = null;
            SelectedTrack = null;
        }

        /// <summary>
        /// The text is marked as searched before suggestions are cleared. A suggestion reply for
        /// this same text that arrives later is then dropped in SuggestionsUpdated instead of
        /// reopening the list.
        /// </summary>
        void SearchExecute(string searchText)
        {
            _searchedText = searchText;
            Suggestions.Clear();
            StartSearch(searchText);
        }

        /// <summary>
        /// Resets the results and the searcher. With no text and no scope it shows the home page
        /// and stops. Otherwise it fills the highlight words, hooks the result events, starts the
        /// searcher for the scope and records the query. The query used is the SearchText property,
        /// so callers set that property first.
        /// </summary>
        void StartSearch(string searchText, bool appendToHistory = true)
        {
            // ClearAll sets ActiveCollection to None, and that setter turns automatic
            // collection activation off. The flag must therefore be set to true after ClearAll, or
            // the first results would not pick a collection.
            ClearAll();
            // Playing from results turns filling back on only after this point, so a plain search
            // does not feed the auto playlist.
            _allowFillPlaylist = false;
            _allowCollectionActivation = true;
            _searcher.Reset();

            // Empty text is a valid query inside a scope; it lists everything by that artist or in
            // that album.
            if (string.IsNullOrEmpty(SearchText) && _albumToSearchIn == null && _artistToSearchIn == null)
            {
                IsHomePageShown = true;
                return;
            }

            _wordsToHighlight.Clear();
            foreach (var word in ExtractWordsToHighlight(_searchText))
                _wordsToHighlight.Add((string)word);

            // Hooked before StartNewSearch, so the results it raises reach the converter handlers
            // below.
            _searcher.SearchResult.Albums.CollectionChanged += SearchResultAlbumsChanged;
            _searcher.SearchResult.Artists.CollectionChanged += SearchResultArtistsChanged;
            _searcher.SearchResult.Tracks.CollectionChanged += SearchResultTracksChanged;
            _searcher.SearchResult.PropertyChanged += SearchResultPropertyChanged;

            // Busy stays set until OnSearcherSearchCompleted or OnSearcherSearchCancelled clears
            // it, and meanwhile the HasMore flags stay false.
            IsCommonSearchBusy = true;
            if (_artistToSearchIn != null)
            {
                _searcher.StartNewSearch(SearchText, _artistToSearchIn);
                if (appendToHistory)
                {
                    // An empty entry goes first when the history has nothing before this query.
                    // Back from the first search then restores empty text and no scope, and
                    // StartSearch turns that into the home page.
                    if (!_searchQueryHistory.HasPrevious)
                    {
                        _searchQueryHistory.AppendQuery(null, null, null);
                    }
                    _searchQueryHistory.AppendQuery(_artistToSearchIn, null, SearchText);
                }
            }
            else if (_albumToSearchIn != null)
            {
                _searcher.StartNewSearch(SearchText, _albumToSearchIn);
                if (appendToHistory)
                {
                    if (!_searchQueryHistory.HasPrevious)
                    {
                        _searchQueryHistory.AppendQuery(null, null, null);
                    }
                    _searchQueryHistory.AppendQuery(null, _albumToSearchIn, SearchText);
                }
            }
            else
            {
                _searcher.StartNewSearch(SearchText);
                if (appendToHistory)
                {
                    if (!_searchQueryHistory.HasPrevious)
                    {
                        _searchQueryHistory.AppendQuery(null, null, null);
                    }
                    _searchQueryHistory.AppendQuery(null, null, SearchText);
                }
            }

            UpdateHistorySearchButtonsState();
        }

        private void UpdateHistorySearchButtonsState()
        {
            HasPreviousSearch = _searchQueryHistory.HasPrevious;
            HasNextSearch = _searchQueryHistory.HasNext;
        }

        /// <summary>
        /// Replays the older query with appendToHistory set to false, so walking the history moves
        /// a position in it rather than adding entries. A null query leaves the current results as
        /// they are.
        /// </summary>
        void PreviousSearchExecute()
        {
            var query = _searchQueryHistory.GetPreviousQuery();
            if (query != null)
            {
                RestoreSearchQuery(query);
                StartSearch(SearchText, false);
                StatisticLog.LogValues("Action.SearchQueryHistory", "PreviousSearchClicked");
            }
            UpdateHistorySearchButtonsState();
        }

        /// <summary>
        /// Works like PreviousSearchExecute in the other direction. The buttons are refreshed
        /// whether or not a newer query existed.
        /// </summary>
        void NextSearchExecute()
        {
            var query = _searchQueryHistory.GetNextQuery();
            if (query != null)
            {
                RestoreSearchQuery(query);
                StartSearch(SearchText, false);
                StatisticLog.LogValues("Action.SearchQueryHistory", "NextSearchClicked");
                UpdateHistorySearchButtonsState();
            }
            UpdateHistorySearchButtonsState();
        }

        /// <summary>
        /// Rebuilds the scope, chips and text from a history entry without searching; the caller
        /// runs StartSearch afterwards. The chip commands match those that StartSearchInArtist and
        /// StartSearchInAlbum build.
        /// </summary>
        void RestoreSearchQuery(SearchQueryHistory.SearchQuery search)
        {
            _artistToSearchIn = null;
            _albumToSearchIn = null;
            SearchText = string.Empty;

            if (search.Artist != null)
            {
                SubSearchChunks.Clear();
                SubSearchChunks.Add(new ChunkInfo { Text = search.Artist.Name, RemoveCommand = ClearAllChunksCommand, ClickCommand = ClearSubSearchTextCommand });
                SearchText = search.SearchText;
                _artistToSearchIn = search.Artist;
            }
            else if (search.Album != null)
            {
                SubSearchChunks.Clear();
                // Album scope gets two chips: the artist chip, whose click widens the scope to
                // that artist, and the album chip.
                SubSearchChunks.Add(new ChunkInfo { Text = search.Album.Artist.Name, RemoveCommand = ClearAllChunksCommand, ClickCommand = RemoveAlbumChunkCommand });
                SubSearchChunks.Add(new ChunkInfo { Text = search.Album.Name, RemoveCommand = RemoveAlbumChunkCommand, ClickCommand = ClearSubSearchTextCommand });
                SearchText = search.SearchText;
                _albumToSearchIn = search.Album;
            }
            else
            {
                SubSearchChunks.Clear();
                SearchText = search.SearchText;
            }
        }

        /// <summary>
        /// Splits on whitespace, so each run of non-space characters becomes one word. For example,
        /// "dark  side " gives ["dark", "side"]. An empty string gives an empty list.
        /// </summary>
        IList ExtractWordsToHighlight(string query)
        {
            var list = new List<string>();

            var matches = Regex.Matches(query, @"(\S+)\s*");
            if (matches.Count > 0)
            {
                foreach (Match match in matches)
                {
                    list.Add(match.Groups[1].Value);
                }
            }
            return list;
        }

        /// <summary>
        /// Empties the visible results and the auto playlist and resets the tab to None. Through
        /// the ActiveCollection setter, that reset also turns off automatic tab activation. The
        /// searcher, scope and text are left alone; ClearSearch and StartSearch deal with those.
        /// </summary>
        void ClearAll()
        {
            ActiveCollection = CollectionKind.None;
            SearchResults.Clear();
            Albums.Clear();
            Artists.Clear();
            Tracks.Clear();
            PlayerViewModel.AutoPlaylist.Tracks.Clear();
            HasMoreAlbums = false;
            HasMoreArtists = false;
            HasMoreTracks = false;
            HasSearchResults = false;
        }

        /// <summary>
        /// Runs on whatever thread the searcher adds albums on, and handles only Add. Each new
        /// Album becomes an AlbumViewModel wired to this class's handlers and sharing
        /// _wordsToHighlight. It is then added on the window thread with a blocking Invoke.
        /// </summary>
        void SearchResultAlbumsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (Album item in e.NewItems)
                {
                    AlbumViewModel newAlbum = new AlbumViewModel(item);
                    newAlbum.AddToPlaylistRequest += OnAlbumAddToPlaylistRequest;
                    newAlbum.PlayPauseRequest += OnAlbumPlayPauseRequest;
                    newAlbum.WordsToHighlight = _wordsToHighlight;
                    newAlbum.ArtistNameClicked += OnArtistNameClicked;
                    newAlbum.AlbumNameClicked += OnAlbumNameClicked;
                    var viewObject = ViewRegistry.Instance.GetView(this);
                    viewObject.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => UpdateAlbumSearchResult(newAlbum)));
                    // After each item the adding thread sleeps 100 ms. A batch of 20 albums
                    // therefore takes at least 2 seconds to reach the list, and rows appear one by
                    // one.
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Same pattern as SearchResultAlbumsChanged, for artists. Artist rows raise no
        /// add-to-playlist request.
        /// </summary>
        void SearchResultArtistsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (Artist item in e.NewItems)
                {
                    ArtistViewModel newArtist = new ArtistViewModel(item);
                    newArtist.PlayPauseRequest += OnArtistPlayPauseRequest;
                    newArtist.WordsToHighlight = _wordsToHighlight;
                    newArtist.ArtistNameClicked += OnArtistNameClicked;
                    newArtist.AlbumNameClicked += OnAlbumNameClicked;
                    var viewObject = ViewRegistry.Instance.GetView(this);
                    viewObject.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => UpdateArtistSearchResult(newArtist)));
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Same pattern again, for tracks. Track rows raise both play and add-to-playlist requests.
        /// </summary>
        void SearchResultTracksChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (Track item in e.NewItems)
                {
                    TrackViewModel newTrack = new TrackViewModel(item);
                    newTrack.PlayPauseRequest += OnTrackPlayPauseRequest;
                    newTrack.AddToPlaylistRequest += OnTrackAddToPlaylistRequest;
                    newTrack.WordsToHighlight = _wordsToHighlight;
                    newTrack.ArtistNameClicked += OnArtistNameClicked;
                    newTrack.AlbumNameClicked += OnAlbumNameClicked;
                    var viewObject = ViewRegistry.Instance.GetView(this);
                    viewObject.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => UpdateTrackSearchResult(newTrack)));
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// The total count for each kind arrives as a property change on the search result. It is
        /// copied into the summary rows on the window thread; other property names are ignored.
        /// </summary>
        void SearchResultPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "TotalTrackEntriesFound")
            {
                var viewObject = ViewRegistry.Instance.GetView(this);
                viewObject.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => UpdateTracksTotalEntryCount(_searcher.SearchResult.TotalTrackEntriesFound)));
            }
            else if (args.PropertyName == "TotalAlbumEntriesFound")
            {
                var viewObject = ViewRegistry.Instance.GetView(this);
                viewObject.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => UpdateAlbumsTotalEntryCount(_searcher.SearchResult.TotalAlbumEntriesFound)));
            }
            else if (args.PropertyName == "TotalArtistEntriesFound")
            {
                var viewObject = ViewRegistry.Instance.GetView(this);
                viewObject.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => UpdateArtistsTotalEntryCount(_searcher.SearchResult.TotalArtistEntriesFound)));
            }
        }

        /// <summary>
        /// An album still waiting in _albumToPlaylistTasks keeps its busy mark, even when a new
        /// search recreates its row.
        /// </summary>
        void UpdateAlbumSearchResult(AlbumViewModel albumViewModel)
        {
            if (albumViewModel != null)
            {
                Albums.Add(albumViewModel);

                if (_albumToPlaylistTasks.FirstOrDefault(item => item.Item1 == albumViewModel.AlbumModel) != null)
                    albumViewModel.IsAddToPlaylistBusy = true;

                UpdateHasMoreAlbums();

                // Only the first result of a search can change the tab, because setting the tab
                // clears _allowCollectionActivation.
                if (_allowCollectionActivation)
                    ActiveCollection = CollectionKind.Albums;
            }
        }

        void UpdateArtistSearchResult(ArtistViewModel artistViewModel)
        {
            if (artistViewModel != null)
            {
                Artists.Add(artistViewModel);
                UpdateHasMoreArtists();

                if (_allowCollectionActivation)
                    ActiveCollection = CollectionKind.Artists;
            }
        }

        void UpdateTrackSearchResult(TrackViewModel trackViewModel)
        {
            if (trackViewModel != null)
            {
                if (_allowCollectionActivation)
                    ActiveCollection = CollectionKind.Tracks;

                // Each track row gets the player's next and previous version commands.
                trackViewModel.NextVideoVersionCommand = PlayerViewModel.NextVersionCommand;
                trackViewModel.PreviousVideoVersionCommand = PlayerViewModel.PreviousVersionCommand;
                Tracks.Add(trackViewModel);
                UpdateHasMoreTracks();

                // When playing from results, every track found also goes to the auto playlist.
                // With _needPlayNewlyFoundTrack set, the first such track is played and the flag
                // is cleared, so later tracks are only queued. Playback starts only if the player
                // still uses the auto playlist as its source.
                if (_allowFillPlaylist)
                {
                    var playlistTrack = new PlaylistTrack(trackViewModel.TrackModel);
                    PlayerViewModel.AutoPlaylist.Tracks.Add(playlistTrack);
                    if (_needPlayNewlyFoundTrack)
                    {
                        _needPlayNewlyFoundTrack = false;
                        if (PlayerViewModel.UsingAutoPlaylistAsSource)
                            PlayerViewModel.PlayerControlViewModel.Play(playlistTrack);
                    }
                }
            }
        }

        /// <summary>
        /// The track summary goes to index 0 and the album summary right after it, while the artist
        /// summary is appended, so the order does not depend on arrival. For example, Artist, then
        /// Album, then Track arrive as [Artist], then [Album, Artist], then [Track, Album, Artist].
        /// </summary>
        void UpdateTracksTotalEntryCount(int number)
        {
            var resultItem = SearchResults.FirstOrDefault(sr => sr.ResultType == SearchResultViewModel.SearchResultType.Track);

            if (resultItem == null)
            {
                resultItem = new SearchResultViewModel(SearchResultViewModel.SearchResultType.Track, number);
                SearchResults.Insert(0, resultItem);
            }
            else
                resultItem.Count = number;

            UpdateHasMoreTracks();
        }

        void UpdateAlbumsTotalEntryCount(int number)
        {
            var resultItem = SearchResults.FirstOrDefault(sr => sr.ResultType == SearchResultViewModel.SearchResultType.Album);

            if (resultItem == null)
            {
                resultItem = new SearchResultViewModel(SearchResultViewModel.SearchResultType.Album, number);
                // pos is 1 only when a Track row already sits at index 0.
                int pos = 0;
                if (SearchResults.Count > 0 && SearchResults[0].ResultType == SearchResultViewModel.SearchResultType.Track)
                    pos = 1;
                SearchResults.Insert(pos, resultItem);
            }
            else
                resultItem.Count = number;

            UpdateHasMoreAlbums();
        }

        void UpdateArtistsTotalEntryCount(int number)
        {
            var resultItem = SearchResults.FirstOrDefault(sr => sr.ResultType == SearchResultViewModel.SearchResultType.Artist);

            if (resultItem == null)
            {
                resultItem = new SearchResultViewModel(SearchResultViewModel.SearchResultType.Artist, number);
                SearchResults.Add(resultItem);
            }
            else
                resultItem.Count = number;

            UpdateHasMoreArtists();
        }

        /// <summary>
        /// The answer is false while a common search runs. Afterwards the reported total is
        /// compared with the loaded rows: 57 found and 20 loaded gives true. With no track summary
        /// row the answer is false.
        /// </summary>
        void UpdateHasMoreTracks()
        {
            if (IsCommonSearchBusy)
            {
                HasMoreTracks = false;
                return;
            }

            var resultItem = SearchResults.FirstOrDefault(sr => sr.ResultType == SearchResultViewModel.SearchResultType.Track);

            if (resultItem != null)
                HasMoreTracks = resultItem.Count > Tracks.Count;
            else
                HasMoreTracks = false;
        }

        void UpdateHasMoreAlbums()
        {
            if (IsCommonSearchBusy)
            {
                HasMoreAlbums = false;
                return;
            }

            var resultItem = SearchResults.FirstOrDefault(sr => sr.ResultType == SearchResultViewModel.SearchResultType.Album);

            if (resultItem != null)
                HasMoreAlbums = resultItem.Count > Albums.Count;
            else
                HasMoreAlbums = false;
        }

        void UpdateHasMoreArtists()
        {
            if (IsCommonSearchBusy)
            {
                HasMoreArtists = false;
                return;
            }

            var resultItem = SearchResults.FirstOrDefault(sr => sr.ResultType == SearchResultViewModel.SearchResultType.Artist);

            if (resultItem != null)
                HasMoreArtists = resultItem.Count > Artists.Count;
            else
                HasMoreArtists = false;
        }

        /// <summary>
        /// True when any summary row has a count above zero. Rows that all show 0, or no rows at
        /// all, give false.
        /// </summary>
        void UpdateHasSearchResults()
        {
            foreach (SearchResultViewModel item in SearchResults)
            {
                if (item.Count > 0)
                {
                    HasSearchResults = true;
                    return;
                }
            }

            HasSearchResults = false;
        }

        /// <summary>
        /// Narrows the search to the artist of the clicked row. Clicking the artist already in
        /// scope, or a sender of another type, leaves the field unchanged and returns. The new
        /// search runs on the window thread through Dispatcher.Invoke.
        /// </summary>
        void OnArtistNameClicked(object sender, EventArgs args)
        {
            Artist previousArtist = _artistToSearchIn;
            if (sender is AlbumViewModel)
            {
                AlbumViewModel album = sender as AlbumViewModel;
                _artistToSearchIn = album.AlbumModel.Artist;
            }
            else if (sender is ArtistViewModel)
            {
                ArtistViewModel artist = sender as ArtistViewModel;
                _artistToSearchIn = artist.ArtistModel;
            }
            else if (sender is TrackViewModel)
            {
                TrackViewModel track = sender as TrackViewModel;
                _artistToSearchIn = track.TrackModel.Artist;
            }

            if (previousArtist == _artistToSearchIn)
                return;

            var viewObject = ViewRegistry.Instance.GetView(this);
            viewObject.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(StartSearchInArtist));
        }

        /// <summary>
        /// Album counterpart of OnArtistNameClicked. Only album rows and track rows are handled;
        /// any other sender leaves the scope unchanged, and the method returns.
        /// </summary>
        void OnAlbumNameClicked(object sender, EventArgs args)
        {
            Album previousAlbum = _albumToSearchIn;
            if (sender is AlbumViewModel)
            {
                AlbumViewModel album = sender as AlbumViewModel;
                _albumToSearchIn = album.AlbumModel;
            }
            else if (sender is TrackViewModel)
            {
                TrackViewModel track = sender as TrackViewModel;
                _albumToSearchIn = track.TrackModel.Album;
            }

            if (previousAlbum == _albumToSearchIn)
                return;

            var viewObject = ViewRegistry.Instance.GetView(this);
            viewObject.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(StartSearchInAlbum));
        }

        /// <summary>
        /// Play on an album row stops any running search and starts a search in that album that
        /// plays what it finds.
        /// </summary>
        void OnAlbumPlayPauseRequest(object sender, EventArgs args)
        {
            AlbumViewModel album = sender as AlbumViewModel;
            if (album == null)
                return;

            if (IsCommonSearchBusy)
                _searcher.StopSearch();

            _albumToSearchIn = album.AlbumModel;

            var viewObject = ViewRegistry.Instance.GetView(this);
            viewObject.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                StartSearchInAlbum();
                // These flags are set after StartSearchInAlbum because StartSearch sets
                // _allowFillPlaylist to false, so setting them earlier would wipe them. The first
                // track that arrives is then played.
                _needPlayNewlyFoundTrack = true;
                _allowFillPlaylist = true;
                PlayerViewModel.UsingAutoPlaylistAsSource = true;
            }));
        }

        /// <summary>
        /// Adds to the active playlist and does nothing when there is none. A fully loaded album is
        /// copied in at once. Otherwise the album and the target playlist are queued, and
        /// OnAdditionalInfoLoaderAlbumProcessed finishes the job. The tracks then go to the
        /// playlist that was active at request time, even if another playlist becomes active
        /// meanwhile.
        /// </summary>
        void OnAlbumAddToPlaylistRequest(object sender, EventArgs args)
        {
            if (PlayerViewModel.ActivePlaylist == null)
                return;

            AlbumViewModel album = sender as AlbumViewModel;
            if (album == null)
                return;
            SelectedAlbum = album;
            if (album.AlbumModel.IsFull)
            {
                foreach (Track track in album.AlbumModel.Tracks)
                {
                    PlayerViewModel.ActivePlaylist.PlaylistModel.Tracks.Add(new PlaylistTrack(track));
                }
            }
            else
            {
                album.IsAddToPlaylistBusy = true;
                _albumToPlaylistTasks.Add(Tuple.Create(album.AlbumModel, PlayerViewModel.ActivePlaylist.PlaylistModel));
            }
        }

        /// <summary>
        /// Same as OnAlbumPlayPauseRequest, with an artist scope.
        /// </summary>
        void OnArtistPlayPauseRequest(object sender, EventArgs args)
        {
            ArtistViewModel artist = sender as ArtistViewModel;
            if (artist == null)
                return;

            if (IsCommonSearchBusy)
                _searcher.StopSearch();

            _artistToSearchIn = artist.ArtistModel;

            var viewObject = ViewRegistry.Instance.GetView(this);
            viewObject.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                StartSearchInArtist();
                _needPlayNewlyFoundTrack = true;
                _allowFillPlaylist = true;
                PlayerViewModel.UsingAutoPlaylistAsSource = true;
            }));
        }

        /// <summary>
        /// Adds one track to the active playlist and selects its row. Nothing happens when there is
        /// no active playlist.
        /// </summary>
        void OnTrackAddToPlaylistRequest(object sender, EventArgs args)
        {
            if (PlayerViewModel.ActivePlaylist == null)
                return;

            TrackViewModel track = sender as TrackViewModel;
            if (track == null)
                return;
            SelectedTrack = track;
            PlayerViewModel.ActivePlaylist.PlaylistModel.Tracks.Add(new PlaylistTrack(track.TrackModel));
        }

        /// <summary>
        /// For the row already playing from the auto playlist, this toggles pause and play. For
        /// another row, the first time after a search it fills the auto playlist with every loaded
        /// track and switches filling on, so tracks found later are appended. It then looks up the
        /// matching playlist entry by model and plays it; if none matches, nothing plays.
        /// </summary>
        void OnTrackPlayPauseRequest(object sender, EventArgs args)
        {
            TrackViewModel track = sender as TrackViewModel;
            if (track == null)
                return;

            if (track == _autoPlayedTrack)
            {
                if (PlayerViewModel.PlayerControlViewModel.IsPlayed)
                {
                    PlayerViewModel.PlayerControlViewModel.Pause();
                    SelectedTrack = track;
                }
                else
                {
                    PlayerViewModel.PlayerControlViewModel.Play(null);
                    SelectedTrack = track;
                }

                return;
            }

            if (!_allowFillPlaylist)
            {
                foreach (TrackViewModel item in Tracks)
                {
                    PlayerViewModel.AutoPlaylist.Tracks.Add(new PlaylistTrack(item.TrackModel));
                }
                _allowFillPlaylist = true;
            }

            PlaylistTrack currentTrack;
            if ((currentTrack = PlayerViewModel.AutoPlaylist.Tracks.FirstOrDefault(item => item.MusicInfoTrack == track.TrackModel)) == null)
                return;

            SelectedTrack = track;
            PlayerViewModel.PlayerControlViewModel.Play(currentTrack);


        }

        /// <summary>
        /// Keeps _autoPlayedTrack pointing at the result row of the player's current track. A
        /// non-null current track cancels any pending auto-play. A track outside the auto playlist,
        /// or no track, unmarks the old row and forgets it.
        /// </summary>
        void OnPlayerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "CurrentTrack")
            {
                TrackViewModel newTrack = null;
                var playerTrackModel = PlayerViewModel.PlayerControlViewModel.CurrentTrack;
                if (playerTrackModel != null)
                    _needPlayNewlyFoundTrack = false;

                if (PlayerViewModel.AutoPlaylist.Tracks.Contains(playerTrackModel) && playerTrackModel != null)
                    newTrack = Tracks.FirstOrDefault(item => item.TrackModel == playerTrackModel.MusicInfoTrack);
                else
                {
                    if (_autoPlayedTrack != null)
                        _autoPlayedTrack.IsPlayed = false;
                    _autoPlayedTrack = null;
                    return;
                }

                if (newTrack != _autoPlayedTrack)
                {
                    if (_autoPlayedTrack != null)
                        _autoPlayedTrack.IsPlayed = false;

                    // Selection follows playback only when it was on the row that was playing
                    // before. A selection the user moved elsewhere is left alone.
                    if (_autoPlayedTrack == SelectedTrack)
                        SelectedTrack = newTrack;

                    _autoPlayedTrack = newTrack;

                    if (_autoPlayedTrack != null)
                        _autoPlayedTrack.IsPlayed = PlayerViewModel.PlayerControlViewModel.IsPlayed;
                }
            }
            else if (args.PropertyName == "IsPlayed")
            {
                if (_autoPlayedTrack != null)
                    _autoPlayedTrack.IsPlayed = PlayerViewModel.PlayerControlViewModel.IsPlayed;
            }
        }

        /// <summary>
        /// Called when the player runs off the end of the auto playlist. Going backwards with
        /// tracks left steps to the previous one. Going forwards, playback resets unless the
        /// playlist is being fed from results, more tracks exist and no search is running. In that
        /// case more tracks are requested, and if the player was playing, UpdateTrackSearchResult
        /// starts the first new track when it adds it.
        /// </summary>
        void OnAutoPlaylistFinished(object sender, bool isDirectionForward)
        {
            if (!isDirectionForward)
            {
                if (PlayerViewModel.AutoPlaylist.Tracks.Count == 0)
                    PlayerViewModel.PlayerControlViewModel.Reset();
                else
                {
                    PlayerViewModel.PlayerControlViewModel.Previous(true);
                    return;
                }
            }

            if (!_allowFillPlaylist || !HasMoreTracks || IsCommonSearchBusy)
            {
                PlayerViewModel.PlayerControlViewModel.Reset();
                return;
            }

            _needPlayNewlyFoundTrack = PlayerViewModel.PlayerControlViewModel.IsPlayed;
            MoreTracksCommandExecute();
        }

        /// <summary>
        /// Cancellation clears all four busy flags on the window thread. Clearing
        /// IsCommonSearchBusy also recomputes the HasMore flags.
        /// </summary>
        void OnSearcherSearchCancelled(object sender, EventArgs args)
        {
            var viewObject = ViewRegistry.Instance.GetView(this);
            viewObject.Dispatcher.Invoke(new Action(() =>
                {
                    IsCommonSearchBusy = false;
                    IsMoreTracksBusy = false;
                    IsMoreArtistsBusy = false;
                    IsMoreAlbumsBusy = false;
                    IsHomePageShown = false;
                    UpdateHasSearchResults();
                }));
        }

        /// <summary>
        /// Completion clears only the common busy flag; requests for more items end through their
        /// own completion events.
        /// </summary>
        void OnSearcherSearchCompleted(object sender, EventArgs args)
        {
            var viewObject = ViewRegistry.Instance.GetView(this);
            viewObject.Dispatcher.Invoke(new Action(() =>
            {
                IsCommonSearchBusy = false;
                IsHomePageShown = false;
                UpdateHasSearchResults();

            }));
        }

        void OnSearcherFindMoreTracksCompleted(object sender, EventArgs args)
        {
            IsMoreTracksBusy = false;
        }

        void OnSearcherFindMoreAlbumsCompleted(object sender, EventArgs args)
        {
            IsMoreAlbumsBusy = false;
        }

        void OnSearcherFindMoreArtistsCompleted(object sender, EventArgs args)
        {
            IsMoreArtistsBusy = false;
        }

        /// <summary>
        /// Albums that OnAlbumAddToPlaylistRequest did not queue are ignored. A queued album is
        /// removed from the list first. Its row, if still shown, loses the busy mark, and its
        /// tracks are added to the captured playlist through GlobalDispatcher.
        /// </summary>
        void OnAdditionalInfoLoaderAlbumProcessed(object sender, Album album)
        {
            var targetTuple = _albumToPlaylistTasks.FirstOrDefault(item => item.Item1 == album);
            if (targetTuple != null)
            {
                _albumToPlaylistTasks.Remove(targetTuple);

                var albumViewModel = Albums.FirstOrDefault(item => item.AlbumModel == album);
                if (albumViewModel != null)
                    albumViewModel.IsAddToPlaylistBusy = false;

                GlobalDispatcher.Instance.Invoke(new Action(() =>
                {
                    foreach (var track in album.Tracks)
                    {
                        targetTuple.Item2.Tracks.Add(new PlaylistTrack(track));
                    }
                }));
            }
        }

        void ClearSearchExecute()
        {
            ClearSearch();
        }

        /// <summary>
        /// Stops the searcher before resetting it, then drops the text, scope and chips and shows
        /// the home page. With appendToHistory set, an empty entry is pushed, so Back returns to
        /// the search that was cleared.
        /// </summary>
        void ClearSearch(bool appendToHistory = true)
        {
            _searcher.StopSearch();
            SearchText = string.Empty;
            _artistToSearchIn = null;
            _albumToSearchIn = null;
            SubSearchChunks.Clear();
            _searcher.Reset();
            ClearAll();
            IsHomePageShown = true;
            if (appendToHistory)
            {
                _searchQueryHistory.AppendQuery(null, null, null);
                UpdateHistorySearchButtonsState();
            }
        }

        void ShowAboutExecute()
        {
            Logger.Info("ShowAbout command executed");
            StatisticLog.LogValues("Action.FormShown", "About");
            DravotoAbout.Show(DravotoAboutProgram.AlsaTix, Assembly.GetExecutingAssembly(), _applicationSettings.UserID);
        }

        void ExitExecute()
        {
            Logger.Info("Finishing application");

            Logger.Info("Shutdown application");
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Keeps the window's state and bounds in the settings when the program closes, by the
        /// Exit command or by the window's close box.
        /// </summary>
        void StoreWindowBounds(object arg)
        {
            var viewObject = ViewRegistry.Instance.GetView(this);
            _applicationSettings.IsMaximized = viewObject.WindowState == WindowState.Maximized;
            // Size and position are stored only for a normal window, so the last restored bounds
            // are kept when a session ends maximized.
            if (!_applicationSettings.IsMaximized)
            {
                _applicationSettings.MainViewSize = new Size(viewObject.Width, viewObject.Height);
                _applicationSettings.MainViewPosition = new Point(viewObject.Left, viewObject.Top);
            }
        }

        /// <summary>
        /// Drops the last chip and widens the scope by one level without searching: an album scope
        /// becomes its artist, and an artist scope becomes no scope. For example, chips [Artist,
        /// Album] become [Artist], with the album's artist as the scope.
        /// </summary>
        void LastFixedChunkClearCommandExecute()
        {
            if (_albumToSearchIn != null)
            {
                _artistToSearchIn = _albumToSearchIn.Artist;
                _albumToSearchIn = null;
                if (SubSearchChunks.Count > 0)
                    SubSearchChunks.RemoveAt(SubSearchChunks.Count - 1);
            }
            else if (_artistToSearchIn != null)
            {
                _artistToSearchIn = null;
                _albumToSearchIn = null;
                if (SubSearchChunks.Count > 0)
                    SubSearchChunks.RemoveAt(SubSearchChunks.Count - 1);
            }
        }

        void MoreAlbumsCommandExecute()
        {
            if (_searcher != null)
            {
                IsMoreAlbumsBusy = true;
                _searcher.FindMoreAlbums();
                StatisticLog.LogValues("Action.More", "MoreAlbumsCommandExecuted");
            }
        }

        /// <summary>
        /// More tracks needs at least one track already found, while more albums and more artists
        /// need only a searcher. Each command sets its busy flag, and the matching completion event
        /// clears it.
        /// </summary>
        void MoreTracksCommandExecute()
        {
            if (_searcher != null && _searcher.SearchResult.Tracks.Count > 0)
            {
                IsMoreTracksBusy = true;
                _searcher.FindMoreTracks();
                StatisticLog.LogValues("Action.More", "MoreTracksCommandExecuted");
            }
        }

        void MoreArtistsCommandExecute()
        {
            if (_searcher != null)
            {
                IsMoreArtistsBusy = true;
                _searcher.FindMoreArtists();
                StatisticLog.LogValues("Action.More", "MoreArtistsCommandExecuted");
            }
        }

        /// <summary>
        /// Sets up an artist-only scope with one chip. Clicking the chip clears typed text, and
        /// removing it clears the whole search. The search then runs with empty text, so everything
        /// by the artist is listed. Nothing happens when no artist is set.
        /// </summary>
        void StartSearchInArtist()
        {
            if (_artistToSearchIn != null)
            {
                _albumToSearchIn = null;
                SubSearchChunks.Clear();
                SubSearchChunks.Add(new ChunkInfo { Text = _artistToSearchIn.Name, RemoveCommand = ClearAllChunksCommand, ClickCommand = ClearSubSearchTextCommand,
                    RemoveButtonTooltip = SolraVio_UI.btnClearSearchTooltip, TextTooltip = SolraVio_UI.btnSearchByArtistTooltip });
                SearchText = string.Empty;
                StatisticLog.LogValues("Action.StartSearchInArtist", _artistToSearchIn.Name);
                StartSearch(SearchText);
            }
        }

        /// <summary>
        /// An album scope gets two chips. The artist chip's click and the album chip's remove
        /// button both widen the scope to the artist through RemoveAlbumChunkCommand. The album
        /// chip's click clears typed text.
        /// </summary>
        void StartSearchInAlbum()
        {
            if (_albumToSearchIn != null)
            {
                _artistToSearchIn = null;
                SubSearchChunks.Clear();
                SubSearchChunks.Add(new ChunkInfo { Text = _albumToSearchIn.Artist.Name, RemoveCommand = ClearAllChunksCommand, ClickCommand = RemoveAlbumChunkCommand,
                    RemoveButtonTooltip = SolraVio_UI.btnClearSearchTooltip, TextTooltip = SolraVio_UI.btnSearchByArtistTooltip});
                SubSearchChunks.Add(new ChunkInfo { Text = _albumToSearchIn.Name, RemoveCommand = RemoveAlbumChunkCommand, ClickCommand = ClearSubSearchTextCommand,
                    RemoveButtonTooltip = SolraVio_UI.btnSearchByArtistTooltip, TextTooltip = SolraVio_UI.btnSearchByAlbumTooltip });
                SearchText = string.Empty;
                // The statistics value joins the artist name and the album name with "#".
                StatisticLog.LogValues("Action.StartSearchInAlbum", _albumToSearchIn.Artist.Name + "#" + _albumToSearchIn.Name);
                StartSearch(SearchText);
            }
        }

        /// <summary>
        /// Removing the artist chip clears the whole search, text included, and records an empty
        /// history entry.
        /// </summary>
        void ClearAllChunksExecute()
        {
            ClearSearch();
        }

        /// <summary>
        /// Widens an album scope to the album's artist and searches there. Without an album scope
        /// nothing happens.
        /// </summary>
        void RemoveAlbumChunkExecute()
        {
            if (_albumToSearchIn != null)
            {
                _artistToSearchIn = _albumToSearchIn.Artist;
                _albumToSearchIn = null;
                var viewObject = ViewRegistry.Instance.GetView(this);
                viewObject.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(StartSearchInArtist));
            }
        }

        /// <summary>
        /// Clears typed text and reruns the search in the current scope. With no text nothing
        /// happens; with no scope the text is only cleared.
        /// </summary>
        void ClearSubSearchSearchTextExecute()
        {
            if (string.IsNullOrEmpty(SearchText))
                return;
            SearchText = string.Empty;
            if (_albumToSearchIn != null)
                StartSearchInAlbum();
            else if (_artistToSearchIn != null)
                StartSearchInArtist();
        }

        /// <summary>
        /// Mediator callback that ignores arguments that are not a CollectionKind. Setting the
        /// property to a value it already holds returns at once, so this message does not loop.
        /// </summary>
        void OnActiveCollectionChanged(object arg)
        {
            if (!(arg is CollectionKind))
                return;
            ActiveCollection = (CollectionKind)arg;
        }

        /// <summary>
        /// Filtering, including its web request, runs on the thread that raised the event; only the
        /// list update goes to the window thread. The list is cleared each time and left empty when
        /// the reply is for the text that was just searched.
        /// </summary>
        void SuggestionsUpdated(object sender, string query, List<Interface.Common> suggestions)
        {
            var filtered = FilterSuggestions(suggestions, query);
            var view = Common.Tools.ViewRegistry.Instance.GetView(this);
            view.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    Suggestions.Clear();
                    if (query == _searchedText)
                        return;
                    foreach (var item in filtered)
                        Suggestions.Add(new SuggestionViewModel(item, _suggestionsToHighlight));
                }));
        }

        /// <summary>
        /// Extends the suggestor's list with web completions and then builds the result. Albums are
        /// dropped, other non-track items keep their order, and tracks follow once near-duplicates
        /// are removed. At most 10 items are returned. The list passed in is changed in place.
        /// </summary>
        List<Interface.Common> FilterSuggestions(List<Interface.Common> suggestions, string query)
        {
            List<Interface.Common> items = new List<Interface.Common>();
            List<Interface.Common> uniqueTracks = new List<Interface.Common>();
            // The web lookup runs only for non-empty queries. Any failure of the request or of
            // parsing is swallowed, which leaves just the suggestor's items.
            if (query.Length >= 1)
            {
                try
                {
                    // If the suggestor found an artist, the request uses that artist's name;
                    // otherwise it uses the raw query. The name is escaped and followed by " - "
                    // in the query text.
                    var artist = suggestions.FirstOrDefault(x => x is Interface.Artist);
                    string queryArtist = string.Empty;
                    if (artist != null)
                        queryArtist = (artist as Interface.Artist).ArtistName;
                    else
                        queryArtist = query;

                    var url = string.Format(SolraVio.Misc.ServiceUrls.VideoSuggest + "complete/search?ds=yt&client=youtube&hjson=t&cp=1&q={0} - &alt=json",
                                            Uri.EscapeDataString(queryArtist));
                    var req = WebRequest.Create(url) as HttpWebRequest;
                    req.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.31 (KHTML, like Gecko) Chrome/26.0.1410.43 Safari/537.31";
                    SharpJSON.JSONArray json;
                    using (WebResponse response = req.GetResponse())
                    {
                        using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                        {
                            json = new SharpJSON.JSONArray(reader.ReadToEnd());
                        }
                    }
                    // The reply is read as an array whose second element lists the completions.
                    // Each completion is an array whose first element is the text.
                    var completions = json.GetJSONArray(1);
                    for (int i = 0; i < completions.Length; i++)
                    {
                        try
                        {
                            var item = completions.GetJSONArray(i);
                            string itemValue = item.GetString(0);
                            // A completion splits on "-": the first part is the artist and the
                            // second the track, each trimmed of spaces and title-cased. So "some
                            // band - a song" gives artist "Some Band" and track "A Song", and any
                            // parts after a second "-" are ignored. Text with no "-" has no second
                            // part, and the resulting exception skips that completion.
                            var splittedValues = itemValue.Split(new char[] { '-' }).ToList();
                            var trimmedValues = splittedValues.Select<string, string>(lstItem => lstItem.Trim(new char[] { ' ' })).ToList();
                            var trackName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(trimmedValues[1].ToLower());
                            var artistName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(trimmedValues[0].ToLower());
                            // A square-bracket span is cut out first. Then one parenthesised span
                            // holding a word such as bonus, mix, explicit, album, clean or
                            // remaster is cut out. The patterns are greedy, so "Song (Live) (Bonus
                            // Track)" loses everything from the first "(" to the last ")" and
                            // becomes "Song".
                            var bracketsRegex = new Regex(@"\[.*\]", RegexOptions.IgnoreCase);
                            var tagsRegex = new Regex(@"\(.*bonus.*\)|\(.*mix.*\)|\(.*explicit.*\)|\(.*album.*\)|\(.*clean.*\)|\(.*niverse.*\)|\(.*remaster.*\)", RegexOptions.IgnoreCase);
                            try
                            {
                                var m = bracketsRegex.Match(trackName);
                                if (m.Success)
                                    trackName = trackName.Replace(m.Value, string.Empty).Trim(new char[] { ' ' });
                                m = tagsRegex.Match(trackName);
                                if (m.Success)
                                    trackName = trackName.Replace(m.Value, string.Empty).Trim(new char[] { ' ' });
                            }
                            catch (Exception)
                            {
                            }

                            // Web completions are appended after the suggestor's items, so in the
                            // deduplication below they lose to any earlier, near-identical track.
                            suggestions.Add(new Interface.Track { RelatedArtist = new Interface.Artist(artistName), TrackName = trackName });
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            foreach (var item in suggestions)
            {
                var currentAlbum = item as Interface.Album;
                if (currentAlbum == null)
                {
                    var currentTrack = item as Interface.Track;
                    if (currentTrack != null)
                    {
                        // A track is kept only if no track already kept matches it above
                        // SimilarityThreshold on both artist name and track name, so the first of
                        // each near-duplicate group wins.
                        if (!uniqueTracks.Any(x => _levensteinMetric.GetSimilarity((x as Interface.Track).RelatedArtist.ArtistName, currentTrack.RelatedArtist.ArtistName) > SimilarityThreshold &&
                                                _levensteinMetric.GetSimilarity((x as Interface.Track).TrackName, currentTrack.TrackName) > SimilarityThreshold))
                            uniqueTracks.Add(item);
                    }
                    else
                        items.Add(item);
                }
            }
            // Non-track items come first and tracks after. With 4 other items and 9 unique tracks,
            // the result is the 4 others plus the first 6 tracks.
            items.AddRange(uniqueTracks);
            if (items.Count > 10)
                return items.GetRange(0, 10);

            return items;
        }

        /// <summary>
        /// Deferred to ApplicationIdle, so the update window is built after the dispatcher's
        /// pending layout and render work for the main window. The pieces share one
        /// RegistrySettings and one notification detector, and the start value comes from the web
        /// settings.
        /// </summary>
        void WindowIsLoaded()
        {
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action)(() =>
                {
                    var settings = new RegistrySettings("AlsaTix");
                    var notificationDetector = new NotificationAfterInstallationDetector(settings);
                    var onlineInstallerRunner =
                        new OnlineInstallerRunner(LanguageMapper.ResolveLanguage(CultureInfo.CurrentCulture)
                    );
                    var onlineInstallerUpdaterFactory =
                        new OnlineInstallerUpdaterFactory(notificationDetector,
                                                          onlineInstallerRunner,
                                                          new QuickMusicFinderShutdown(Application.Current));

                    // The statistics flag is passed as a delegate, so the collector reads the
                    // setting's value whenever it calls the delegate. A new Guid string is
                    // generated on each load.
                    var analyticsCollector =
                    GAnalytics.GAnalytics.GAnalyticsAsyncCollector.Create("UA-XXXXXXXX-X",
                                                                          Guid.NewGuid().ToString(),
                                                                          () =>
                                                                              _applicationSettings.
                                                                                  IsStatisticsInstalled);
                    var updateWindowModel =
                        new UpdateWindowModel(_webSettings.Settings["Start_Product_Update"],
                                              settings,
                                              new CurrentTimeProvider(),
                                              onlineInstallerUpdaterFactory.CreateInstance(),
                                              notificationDetector,
                                              _applicationSettings,
                                              analyticsCollector);

                    var updateWindowViewModel = new UpdateWindowViewModel(settings, updateWindowModel,
                                                                          new CurrentTimeProvider());
                    var updateWindowPresenter = new UpdateWindowPresenter(updateWindowViewModel);
                    // The presenter closes its window when the update button is clicked, and the
                    // main view is passed as the window's owner.
                    updateWindowViewModel.UpdateButtonClicked += (sender, args) => updateWindowPresenter.Close();
                    updateWindowPresenter.Show(_mainView);
                }));
        }

        void GetFlashPlayerExecute()
        {
            Process.Start(AdobeFlashPlayerInstallerUrl);
        }

        /// <summary>
        /// The worker is wired once, here. CheckForUpdates only starts it and skips the request
        /// while a check is already running.
        /// </summary>
        void InitUpdateWorker()
        {
            _updateWorker = new BackgroundWorker();
            _updateWorker.DoWork += CheckUpdates;
            _updateWorker.RunWorkerCompleted += UpdateWorkerRunWorkerCompleted;
        }

        void UpdateWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (_updateStatus == UpdateStatus.UpdateAvailable)
            {
                NewVersion = AppUpdater.UpdateInformation.AppVersion;
                CurrentVersion = string.Format("{0}.{1}.{2}", _version.Major, _version.Minor, _version.Build);
                var culture = new CultureInfo(_applicationSettings.Culture);

                SetReleaseDate(culture);

                _downloadLink = AppUpdater.UpdateInformation.DownloadURL;
                if (_updateStatus == UpdateStatus.NoUpdateAvailable || _updateStatus == UpdateStatus.UpdateAvailable)
                {
                    _historyLink = AppUpdater.UpdateInformation.ChangelogURL;
                    _applicationSettings.ChangelogURL = _historyLink;
                }
                Logger.Info("Update check completed. New version available");
                Logger.Info("Current version: {0}", CurrentVersion);
                ShowUpdateScreen = true;
            }
            else if (_updateStatus == UpdateStatus.Error)
                Logger.Warn("Updates check failed");
            else if (_updateStatus == UpdateStatus.NoUpdateAvailable)
                Logger.Info("Update check completed. Version is up to date");
        }

        /// <summary>
        /// Runs on the worker's thread. Its result goes into _updateStatus for the completed
        /// handler, not through the event args.
        /// </summary>
        void CheckUpdates(object sender, DoWorkEventArgs e)
        {
            var currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
            var culture = new CultureInfo(_applicationSettings.Culture);
            _updateStatus = AppUpdater.CheckForUpdate(AppType.AlsaTix, currentVersion, culture);
        }

        /// <summary>
        /// The release date must be day, month and two-digit year. Month names follow the culture
        /// from the settings. If parsing or formatting throws, the label is set to null.
        /// </summary>
        void SetReleaseDate(CultureInfo culture)
        {
            try
            {
                var releaseDate = DateTime.ParseExact(AppUpdater.UpdateInformation.ReleaseDate, "dd/MM/yy", CultureInfo.InvariantCulture);
                LatestReleaseDate = DravotoCommon.WndLblReleaseDate + " " + string.Format(
                    DravotoCommon.WndIntroductionReleaseDate,
                    releaseDate.Year,
                    culture.DateTimeFormat.GetMonthName(releaseDate.Month),
                    releaseDate.Day);
            }
            catch (Exception)
            {
                LatestReleaseDate = null;
            }
        }

        /// <summary>
        /// Mediator callback for the CheckForUpdates message.
        /// </summary>
        public void CheckForUpdates(object sender)
        {
            Logger.Info("Checking for updates");
            if (!_updateWorker.IsBusy)
            {
                _updateWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// The click time is written before the download link is opened. A blank link does nothing.
        /// </summary>
        void DownloadNewVersionExecute()
        {
            if (!String.IsNullOrWhiteSpace(_downloadLink))
            {
                AppDataUnixTimeFileWriterForInnoSetup.WriteUpdateBtnClickTime(_applicationSettings.CurrentApplication);
                Process.Start(_downloadLink);
            }
        }

        /// <summary>
        /// A failure to open the changelog is logged, not thrown.
        /// </summary>
        void OpenHistoryExecute()
        {
            Logger.Info("ShowVersionHistory command executed");
            if (String.IsNullOrWhiteSpace(_historyLink))
            {
                return;
            }
            try
            {
                Process.Start(_historyLink);
            }
            catch (Exception e)
            {
                Logger.WarnException("Cannot open version history site page", e);
            }
        }

        public SimpleCommand DragDropTwoListsCommand { get; private set; }

        /// <summary>
        /// Ignores null input and does nothing while more than one window is open. Otherwise it
        /// only checks whether the drag data carries a list of PlaylistTrackViewModel.
        /// </summary>
        void DragDropTwoLists(object sender)
        {
            if (sender == null)
            {
                return;
            }
            if (Application.Current.Windows.Count > 1)
            {
                return;
            }
            var args = (DragEventArgs)sender;
            var playlistTracks = args.Data.GetDataPresent(typeof(List<PlaylistTrackViewModel>));
        }
        #endregion

        /// <summary>
        /// Builds the shared model parts first: the web settings, then one storage shared by the
        /// loader, observer, searcher and player. Searcher and player events are wired here, before
        /// any search can run. Collections that the result handlers use, such as
        /// _albumToPlaylistTasks, are created here as well.
        /// </summary>
        public MainViewModel(SolraVio.UI.Views.MainView mainView, ApplicationSettings applicationSettings)
        {
            // The web settings are fetched while the constructor runs. A ContentDeterminator is
            // given a remote retriever, the bundled default resource and a validator to produce
            // the content.
            var remoteContentRetriever = new RemoteContentRetriever(WebSettingsUrl);
            var localContentRetriever = new LocalContentRetriever("Common.Resources.DefaultSettings.default_update_settings.json");
            var webSettingsValidator = new WebSettingsValidator();
            var contentDeterminator = new ContentDeterminator(remoteContentRetriever, localContentRetriever, webSettingsValidator);
            var content = contentDeterminator.GetContent();
            _webSettings = new WebSettings(content);

            _mainView = mainView;
            _applicationSettings = applicationSettings;

            SearchResults = new ObservableCollection<SearchResultViewModel>();

            _wordsToHighlight = new ObservableCollection<string>();
            _suggestionsToHighlight = new ObservableCollection<string>();

            _musicInfoStorage = new Models.MusicInfo.Storage();

            _version = Assembly.GetExecutingAssembly().GetName().Version;

            _searchQueryHistory = new SearchQueryHistory();
            InitUpdateWorker();
            _additionalInfoLoader = new AdditionalInfoLoader(_musicInfoStorage);
            _coverDownloadManager = new CoverDownloadManager();
            _storageObserver = new Models.MusicInfo.StorageObserver(_musicInfoStorage, _additionalInfoLoader, _coverDownloadManager);
            _searcher = new Searcher(_musicInfoStorage, _additionalInfoLoader);

            _searcher.SearchCanceled += OnSearcherSearchCancelled;
            _searcher.SearchCompleted += OnSearcherSearchCompleted;

            _searcher.FindMoreTracksCompleted += OnSearcherFindMoreTracksCompleted;
            _searcher.FindMoreAlbumsCompleted += OnSearcherFindMoreAlbumsCompleted;
            _searcher.FindMoreArtistsCompleted += OnSearcherFindMoreArtistsCompleted;

            Albums = new ObservableCollection<AlbumViewModel>();
            Artists = new ObservableCollection<ArtistViewModel>();
            Tracks = new ObservableCollection<TrackViewModel>();
            Downloads = new ObservableCollection<ViewModelBase>();
            SocialButtonsViewModel = new SocialButtonsViewModel("MusicBox",
                                                                new NorbetraSocialButtonsLinkCreator(),
                                                                new AlwaysProductionEnvironmentProvider(),
                                                                 false,
                                                                 _applicationSettings
                );

            PlayerViewModel = new PlayerViewModel(_musicInfoStorage, false);
            // The account view model exists only when the player has a sync manager; otherwise
            // AccountViewModel stays null.
            if (PlayerViewModel.SyncManager!=null)
            {
                AccountViewModel = new AccountViewModel(PlayerViewModel.SyncManager.AccountManager);
            }
            SubSearchChunks = new ObservableCollection<ChunkInfo>();

            _albumToPlaylistTasks = new List<Tuple<Album, Playlist>>();

            // Tab changes, update checks, playlist selection and application closing all reach
            // this class as mediator messages.
            Mediator<ViewModelMessage>.Instance.Register(OnActiveCollectionChanged, ViewModelMessage.ActiveCollectionChanged);
            Mediator<ViewModelMessage>.Instance.Register(CheckForUpdates, ViewModelMessage.CheckForUpdates);
            Mediator<ViewModelMessage>.Instance.Register(SelectionLost, ViewModelMessage.SelectionInPlaylist);
            Mediator<ViewModelMessage>.Instance.Register(StoreWindowBounds, ViewModelMessage.ApplicationClosing);
            PlayerViewModel.PlayerControlViewModel.PropertyChanged += OnPlayerPropertyChanged;
            PlayerViewModel.AutoPlaylistFinished += OnAutoPlaylistFinished;

            ActiveCollection = CollectionKind.None;

            _additionalInfoLoader.AlbumProcessed += OnAdditionalInfoLoaderAlbumProcessed;

            IsHomePageShown = true;
            // The flash player screen is requested only when no flash player is reported, and
            // ShowUpdateScreen can still hide it.
            ShowAdobeFlashPlayerScreen = !AwesomiumUtils.Utils.FlashPlayerAvailable;
            Suggestions = new ObservableCollection<SuggestionViewModel>();
            // Suggestions is created before the suggestor event is wired, because
            // SuggestionsUpdated writes to it.
            _suggestor.SuggestionsUpdated += SuggestionsUpdated;

            DragDropTwoListsCommand = new SimpleCommand { ExecuteDelegate = DragDropTwoLists };
            
        }

        #region appupdate

        /// <summary>
        /// _updateStatus is written by CheckUpdates on the worker thread and read by the completed
        /// handler.
        /// </summary>
        BackgroundWorker _updateWorker;
        UpdateStatus _updateStatus;

        /// <summary>
        /// Albums waiting for their full track lists, each paired with the playlist that should
        /// receive them. OnAlbumAddToPlaylistRequest fills the list, and
        /// OnAdditionalInfoLoaderAlbumProcessed empties it.
        /// </summary>
        List<Tuple<Album, Playlist>> _albumToPlaylistTasks;

        #endregion


        #region latest version properties
        string _downloadLink;
        string _historyLink;
        #endregion

        Version _version;

        /// <summary>
        /// One chip in the search scope bar: its text and tooltips, plus the commands for its
        /// remove button and for a click on its text. Each property raises PropertyChanged only
        /// when its value really changes.
        /// </summary>
        public class ChunkInfo : ViewModelBase
        {
            string _text;
            ICommand _removeCommand;
            ICommand _clickCommand;
            string _removeButtonTooltip;
            string _textTooltip;

            public string RemoveButtonTooltip
            {
                get { return _removeButtonTooltip; }
                set
                {
                    if (_removeButtonTooltip == value)
                        return;
                    _removeButtonTooltip = value;
                    OnPropertyChanged("RemoveButtonTooltip");
                }
            }

            public string TextTooltip
            {
                get { return _textTooltip; }
                set
                {
                    if (_textTooltip == value)
                        return;
                    _textTooltip = value;
                    OnPropertyChanged("TextTooltip");
                }
            }

            public string Text
            {
                get { return _text; }
                set
                {
                    if (_text == value)
                        return;
                    _text = value;
                    OnPropertyChanged("Text");
                }
            }
            public ICommand RemoveCommand
            {
                get { return _removeCommand; }
                set
                {
                    if (_removeCommand == value)
                        return;
                    _removeCommand = value;
                    OnPropertyChanged("RemoveCommand");
                }
            }
            public ICommand ClickCommand
            {
                get { return _clickCommand; }
                set
                {
                    if (_clickCommand == value)
                        return;
                    _clickCommand = value;
                    OnPropertyChanged("ClickCommand");
                }
            }
        }
    }
}
