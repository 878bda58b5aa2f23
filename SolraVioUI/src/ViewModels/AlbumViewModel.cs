/*
 * Wraps an Album model for display. It copies the artist name, album name, year and cover, using a
 * bundled thumbnail when there is no cover, and builds a TrackViewModel for each track. It listens
 * to the model's PropertyChanged and to its Tracks collection and queues updates through
 * GlobalDispatcher, so later covers, years and added tracks reach the view. Commands and the name
 * clicks of its tracks are re-raised as events for the owner; this class doesn't act on them
 * itself.
 */
using System;
using System.ComponentModel;
using SolraVio.Models.MusicInfo;
using Common.ViewModels;
using System.Collections.ObjectModel;
using System.Drawing;
using SolraVio.UI.Properties;
using System.Windows.Input;
using Common.Commands;
using System.Collections.Specialized;
using SolraVio.Tools;
using System.Collections.Generic;

namespace SolraVio.UI.ViewModels
{
    public class AlbumViewModel : ViewModelBase
    {
        #region Members

        // UI
        private Bitmap _cover;
        /// <summary>
        /// Null when the album has no artist; Artist and Name are fixed after construction.
        /// </summary>
        private string _artist;
        private string _name;
        private double _estimatedSize;
        private int _year;        
        /// <summary>
        /// Set from outside; this class only stores the value and announces it.
        /// </summary>
        private bool _isAddToPlaylistBusy;
        private ObservableCollection<TrackViewModel> _tracks;
        /// <summary>
        /// Compared by reference, so only a new sequence raises a change, not a changed one.
        /// </summary>
        private IEnumerable<string> _wordsToHighlight;

        // The actual data
        private Album _albumModel;

        private DelegateCommand _downloadCommand;
        private DelegateCommand _artistNameClickCommand;
        private DelegateCommand _albumNameClickCommand;
        private DelegateCommand _addToPlaylistCommand;
        private DelegateCommand _playPauseCommand;

        #endregion

        #region Properties

        public Bitmap Cover
        {
            get { return _cover; }
            set
            {
                if (_cover == value)
                {
                    return;
                }

                _cover = value;
                OnPropertyChanged("Cover");
            }
        }

        public string Artist
        {
            get { return _artist; }
        }

        public string Name
        {
            get { return _name; }
        }

        public double EstimatedSize
        {
            get { return _estimatedSize; }
        }

        public int Year
        {
            get { return _year; }
            private set
            {
                if (_year == value)
                {
                    return;
                }

                _year = value;
                OnPropertyChanged("Year");
            }
        }
        
        public bool IsAddToPlaylistBusy
        {
            get { return _isAddToPlaylistBusy; }
            set
            {
                if (value == _isAddToPlaylistBusy)
                {
                    return;
                }

                _isAddToPlaylistBusy = value;
                OnPropertyChanged("IsAddToPlaylistBusy");
            }
        }

        /// <summary>
        /// The constructor fills this directly, but later adds are queued through the dispatcher,
        /// so code reading it just after a model add may not see the new track yet.
        /// </summary>
        public ObservableCollection<TrackViewModel> Tracks
        {
            get { return _tracks; }
        }

        public Album AlbumModel
        {
            get { return _albumModel; }
        }

        public ICommand DownloadCommand
        {
            get { return _downloadCommand ?? (_downloadCommand = new DelegateCommand(DownloadCommandExecute)); }
        }

        public ICommand ArtistNameClickCommand
        {
            get { return _artistNameClickCommand ?? (_artistNameClickCommand = new DelegateCommand(ArtistNameClickExecute)); }
        }

        public ICommand AlbumNameClickCommand
        {
            get { return _albumNameClickCommand ?? (_albumNameClickCommand = new DelegateCommand(AlbumNameClickExecute)); }
        }

        public ICommand AddToPlaylistCommand
        {
            get { return _addToPlaylistCommand ?? (_addToPlaylistCommand = new DelegateCommand(AddToPlaylistExecute)); }
        }

        public ICommand PlayPauseCommand
        {
            get { return _playPauseCommand ?? (_playPauseCommand = new DelegateCommand(PlayPauseCommandExecute)); }
        }

        public IEnumerable<string> WordsToHighlight
        {
            get { return _wordsToHighlight; }
            set
            {
                if (_wordsToHighlight == value)
                {
                    return;
                }

                _wordsToHighlight = value;
                OnPropertyChanged("WordsToHighlight");
            }
        }

        #endregion

        #region Constructor

        public AlbumViewModel(Album album)
        {
            _tracks = new ObservableCollection<TrackViewModel>();

            _albumModel = album;
            
            if (_albumModel.Artist != null)
            {
                _artist = _albumModel.Artist.Name;
            }

            _name = _albumModel.Name;
            _year = _albumModel.Year;

            // A missing cover shows the bundled album thumbnail until the model announces one.
            if (_albumModel.Cover != null)
            {
                _cover = _albumModel.Cover;
            }
            else
            {
                _cover = Resources.album_thumb;
            }

            // These subscriptions keep Cover, Year and Tracks in step with later model changes.
            _albumModel.PropertyChanged += OnAlbumModelPropertyChanged;
            _albumModel.Tracks.CollectionChanged += OnAlbumModelTracksChanged;
            
            InitializeTracks();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs synchronously in the constructor, so Tracks is full when construction returns. Only
        /// the album-name and artist-name clicks of each track are forwarded.
        /// </summary>
        private void InitializeTracks()
        {
            foreach (var track in _albumModel.Tracks)
            {
                var trackViewModel = new TrackViewModel(track);
                trackViewModel.AlbumNameClicked += OnTrackAlbumNameClicked;
                trackViewModel.ArtistNameClicked += OnTrackArtistNameClicked;
                _tracks.Add(trackViewModel);
            }
        }

        private void OnAlbumModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // The delegate reads the model when it runs, so it picks up the value current at that
            // time.
            GlobalDispatcher.Instance.BeginInvoke(new Action(delegate 
            {
                if (args.PropertyName == "Cover")
                {
                    // A cover changed to null is ignored, so the previous or placeholder image
                    // stays.
                    if (_albumModel.Cover != null)
                    {
                        Cover = _albumModel.Cover;
                    }
                }
                else if (args.PropertyName == "Year")
                {
                    Year = _albumModel.Year;
                }
            }));
        }

        private void OnAlbumModelTracksChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Only Add notifications are handled, using the item at NewStartingIndex.
            if (args.Action == NotifyCollectionChangedAction.Add) 
            {
                // The view model is built at once on the raising thread, wrapping the track at
                // that index now; only the add to Tracks is queued.
                var trackViewModel = new TrackViewModel(_albumModel.Tracks[args.NewStartingIndex]);
                trackViewModel.AlbumNameClicked += OnTrackAlbumNameClicked;
                trackViewModel.ArtistNameClicked += OnTrackArtistNameClicked;
                GlobalDispatcher.Instance.BeginInvoke(new Action(delegate
                {
                    _tracks.Add(trackViewModel);
                }));
            }
        }

        private void DownloadCommandExecute()
        {
            if (DownloadRequest != null)
            {
                DownloadRequest(this, new EventArgs());
            }
        }

        private void OnTrackDownloadRequest(object sender, EventArgs args)
        {
            if (TrackDownloadRequest != null)
            {
                TrackDownloadRequest(sender, args);
            }
        }

        /// <summary>
        /// Forwards with the track view model as sender, so listeners can tell a track's click from
        /// the album's own click, which sends this object.
        /// </summary>
        private void OnTrackAlbumNameClicked(object sender, EventArgs args)
        {
            if (AlbumNameClicked != null)
            {
                AlbumNameClicked(sender, args);
            }
        }

        private void OnTrackArtistNameClicked(object sender, EventArgs args)
        {
            if (ArtistNameClicked != null)
            {
                ArtistNameClicked(sender, args);
            }
        }

        private void ArtistNameClickExecute()
        {
            if (ArtistNameClicked != null)
            {
                ArtistNameClicked(this, new EventArgs());
            }
        }

        private void AlbumNameClickExecute()
        {
            if (AlbumNameClicked != null)
            {
                AlbumNameClicked(this, new EventArgs());
            }
        }

        /// <summary>
        /// AddToPlaylistRequest and PlayPauseRequest carry this album as sender; what happens next
        /// is up to the listener.
        /// </summary>
        private void AddToPlaylistExecute()
        {
            if (AddToPlaylistRequest != null)
            {
                AddToPlaylistRequest(this, new EventArgs());
            }
        }

        private void PlayPauseCommandExecute()
        {
            if (PlayPauseRequest != null)
            {
                PlayPauseRequest(this, new EventArgs());
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// When the track inside this album was requested to download.
        /// </summary>
        public event EventHandler TrackDownloadRequest;

        /// <summary>
        /// When this whole album was requested to download.
        /// </summary>
        public event EventHandler DownloadRequest;

        public event EventHandler AddToPlaylistRequest;

        public event EventHandler PlayPauseRequest;

        public event EventHandler ArtistNameClicked;

        public event EventHandler AlbumNameClicked;

        #endregion
    }
}
