/*
 * Wraps an Artist model for display: its name, a cover with a bundled fallback, the album count,
 * and a preview of at most ten tracks as TrackViewModels. Preview tracks come first from the
 * albums in order, then from the artist's unrelated tracks. Tracks added later to the unrelated
 * list, or to albums present at construction, fill the preview until the cap is reached.
 * _takenTracksCount is the counter shared by these paths, and every add to Tracks is queued
 * through GlobalDispatcher. Track name clicks and the commands are re-raised as events for the
 * owner.
 */
using System;
using System.ComponentModel;
using SolraVio.Models.MusicInfo;
using Common.ViewModels;
using System.Collections.ObjectModel;
using System.Drawing;
using SolraVio.UI.Properties;
using System.Collections.Generic;
using System.Windows.Input;
using Common.Commands;
using System.Collections.Specialized;
using SolraVio.Tools;

namespace SolraVio.UI.ViewModels
{
    public class ArtistViewModel : ViewModelBase
    {
        #region Members
        
        private Bitmap _cover;
        private string _name;
        private int _albumsCount;
        private ObservableCollection<TrackViewModel> _tracks;
        private IEnumerable<string> _wordsToHighlight;
        /// <summary>
        /// Counts view models created, not items in Tracks, because the adds are queued. It never
        /// decreases, so the cap of ten holds for the life of the object.
        /// </summary>
        private int _takenTracksCount;

        private Artist _artistModel;

        private DelegateCommand _artistNameClickCommand;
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

        public string Name
        {
            get { return _name; }
        }

        public int AlbumsCount
        {
            get { return _albumsCount; }
            set
            {
                if (_albumsCount == value)
                {
                    return;
                }

                _albumsCount = value;
                OnPropertyChanged("AlbumsCount");
            }
        }

        public ObservableCollection<TrackViewModel> Tracks
        {
            get { return _tracks; }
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

        public Artist ArtistModel
        {
            get { return _artistModel; }
        }


        public ICommand ArtistNameClickCommand
        {
            get { return _artistNameClickCommand ?? (_artistNameClickCommand = new DelegateCommand(ArtistNameClickExecute)); }
        }

        public ICommand PlayPauseCommand
        {
            get { return _playPauseCommand ?? (_playPauseCommand = new DelegateCommand(PlayPauseExecute)); }
        }

        #endregion

        #region Constructor

        public ArtistViewModel(Artist artist)
        {
            _artistModel = artist;
            _name = _artistModel.Name;

            if (_artistModel.Cover != null)
            {
                _cover = _artistModel.Cover;
            }
            else
            {
                _cover = Resources.artist_thumb;
            }

            _tracks = new ObservableCollection<TrackViewModel>();
            // Copied now and refreshed only when the album collection changes.
            _albumsCount = _artistModel.Albums.Count;

            _artistModel.PropertyChanged += OnArtistModelPropertyChanged;

            // One handler serves the unrelated list and every album's Tracks, telling them apart
            // only through sender.
            _artistModel.UnrelatedTracks.CollectionChanged += OnArtistModelTracksChanged;
            _artistModel.Albums.CollectionChanged += OnArtistModelAlbumsChanged;

            InitializeTracks();

            // Only albums present now are watched; an album added later changes AlbumsCount, but
            // its tracks never reach the preview.
            foreach (var album in _artistModel.Albums)
            {
                album.Tracks.CollectionChanged += OnArtistModelTracksChanged;
            }
        }

        #endregion        

        #region Methods

        private void InitializeTracks()
        {
            // Take up to ten tracks from the albums first, then from the unrelated tracks. The adds
            // are queued, so the tracks taken are counted here rather than read from Tracks.
            foreach (var album in _artistModel.Albums)
            {
                foreach (var track in album.Tracks)
                {
                    var trackViewModel = new TrackViewModel(track);
                    trackViewModel.AlbumNameClicked += OnTrackAlbumNameClicked;
                    trackViewModel.ArtistNameClicked += OnTrackArtistNameClicked;
                    GlobalDispatcher.Instance.BeginInvoke(new Action(delegate
                    {
                        _tracks.Add(trackViewModel);
                    }));

                    // Example: albums of 4 and 8 tracks give all 4 from the first and 6 from the
                    // second, and the unrelated tracks are then skipped.
                    if (++_takenTracksCount >= 10)
                    {
                        break;
                    }
                }

                // The inner break only leaves the current album; this check stops the outer loop.
                if (_takenTracksCount >= 10)
                {
                    break;
                }
            }

            if (_takenTracksCount >= 10)
            {
                return;
            }

            foreach (var track in _artistModel.UnrelatedTracks)
            {
                var trackViewModel = new TrackViewModel(track);
                trackViewModel.AlbumNameClicked += OnTrackAlbumNameClicked;
                trackViewModel.ArtistNameClicked += OnTrackArtistNameClicked;
                GlobalDispatcher.Instance.BeginInvoke(new Action(delegate
                {
                    _tracks.Add(trackViewModel);
                }));

                if (++_takenTracksCount >= 10)
                {
                    return;
                }
            }
        }

        private void OnArtistModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // The null check runs on the raising thread, and the queued delegate reads Cover again
            // when it runs.
            if (args.PropertyName == "Cover")
            {
                if (_artistModel.Cover != null)
                {
                    GlobalDispatcher.Instance.BeginInvoke(new Action(delegate
                    {
                        Cover = _artistModel.Cover;
                    }));
                }
            }
        }

        private void OnArtistModelTracksChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (args.Action == NotifyCollectionChangedAction.Add)
            {
                // Once ten tracks have been taken, later adds are ignored.
                if (_takenTracksCount >= 10)
                {
                    return;
                }

                // Should always be a list of tracks.
                var tracks = sender as ObservableCollection<Track>;
                // A sender of another type is ignored rather than throwing.
                if (tracks == null)
                {
                    return;
                }
                
                // The new track is read from the raising collection at once. The counter is raised
                // before the add is queued, so a burst of adds can't go past ten.
                var trackViewModel = new TrackViewModel(tracks[args.NewStartingIndex]);
                trackViewModel.AlbumNameClicked += OnTrackAlbumNameClicked;
                trackViewModel.ArtistNameClicked += OnTrackArtistNameClicked;
                _takenTracksCount++;
                GlobalDispatcher.Instance.BeginInvoke(new Action(delegate
                {
                    _tracks.Add(trackViewModel);
                }));
            }
        }

        private void OnArtistModelAlbumsChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Any change to the albums, not only an add, re-reads the count when the delegate
            // runs.
            GlobalDispatcher.Instance.BeginInvoke(new Action(delegate
            {
                AlbumsCount = _artistModel.Albums.Count;
            }));
        }

        #endregion

        #region Events

        private void OnTrackDownloadRequest(object sender, EventArgs args)
        {
            if (TrackDownloadRequest != null)
            {
                TrackDownloadRequest(sender, args);
            }
        }

        /// <summary>
        /// Track clicks pass the track view model as sender, while ArtistNameClickExecute sends
        /// this object.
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

        private void PlayPauseExecute()
        {
            if (PlayPauseRequest != null)
            {
                PlayPauseRequest(this, new EventArgs());
            }
        }

        /// <summary>
        /// When the track inside this artist was requested to download.
        /// </summary>
        public event EventHandler TrackDownloadRequest;

        public event EventHandler PlayPauseRequest;

        public event EventHandler ArtistNameClicked;

        public event EventHandler AlbumNameClicked;

        #endregion
    }
}
