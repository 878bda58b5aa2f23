using SolraVio.Models.MusicInfo;
using SolraVio.Tools;
using SolraVio.UI.Properties;
using Common.Commands;
using Common.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Input;

namespace SolraVio.UI.ViewModels {
  /// <summary>
  /// View model of <see cref="Track"/>.
  /// </summary>
  public class TrackViewModel : ViewModelBase {
    #region Private members
    /// <summary>
    /// A name of a track represented by this view model
    /// </summary>
    string _name;

    /// <summary>
    /// Album of a track represented by this view model
    /// </summary>
    string _album;

    /// <summary>
    /// An Artist of a track represented by this view model
    /// </summary>
    string _artist;

    /// <summary>
    /// An Year of a track represented by this view model
    /// </summary>
    int _year;

    /// <summary>
    /// Indicates whether an associated track is player currently by the controlling view
    /// </summary>
    bool _isPlayed;

    /// <summary>
    /// Track's duration
    /// </summary>
    TimeSpan _duration;

    /// <summary>
    /// Playing track's position
    /// </summary>
    TimeSpan _position;

    /// <summary>
    /// Downloaded part of a track
    /// </summary>
    TimeSpan _downloadedDuration;

    /// <summary>
    /// Album cover
    /// </summary>
    Bitmap _albumCover;

    /// <summary>
    /// A model of a view model
    /// </summary>
    Track _trackModel;

    IEnumerable<string> _wordsToHighlight;

    /// <summary>
    /// Command to start/pause a track
    /// </summary>
    private DelegateCommand _playPauseCommand;

    /// <summary>
    /// Command to download a track
    /// </summary>
    private DelegateCommand _downloadCommand;

    /// <summary>
    /// Command to be executed when artist name clicked in a playlist
    /// </summary>
    private DelegateCommand _artistNameClickedCommand;

    /// <summary>
    /// Command to be executed when album name clicked in a playlist
    /// </summary>
    private DelegateCommand _albumNameClickedCommand;

    /// <summary>
    /// Command to add a track to a playlist
    /// </summary>
    private DelegateCommand _addToPlaylistCommand;
    #endregion


    #region Constructors
    /// <summary>
    /// Throws ArgumentNullException on a null track. Artist and album may each be null; their
    /// handlers are attached only when they are present.
    /// </summary>
    public TrackViewModel(Track track) {
      if (track == null)
        throw new ArgumentNullException("track");

      // Name and Duration are read straight into the fields, so no change notification is raised
      // during construction.
      _isPlayed = false;

      _trackModel = track;
      _name = _trackModel.Name;
      
      if (_trackModel.Artist != null) {
        _trackModel.Artist.PropertyChanged += OnRelatedArtistPropertyChanged;
        UpdateArtistInfo();
      }

      if (_trackModel.Album != null) {
        _trackModel.Album.PropertyChanged += OnRelatedAlbumPropertyChanged;
        UpdateAlbumInfo();
      }

      _trackModel.PropertyChanged += OnTrackModelPropertyChanged;

      // Duration is read only here; later changes on the model do not reach the view.
      _duration = _trackModel.Duration;
    }
    #endregion


    #region Public properties
    /// <summary>
    /// Gets a name of a track represented by this view model
    /// </summary>
    public string Name {
      get {
        return _name;
      }
      private set {
        if (_name == value)
          return;
        _name = value;
        OnPropertyChanged("Name");
      }
    }

    /// <summary>
    /// Gets an album of a track represented by this view model
    /// </summary>
    public string Album {
      get {
        return _album;
      }
      private set {
        if (_album == value)
          return;
        _album = value;
        OnPropertyChanged("Album");
      }
    }

    /// <summary>
    /// An Artist of a track represented by this view model
    /// </summary>
    public string Artist {
      get {
        return _artist;
      }
      private set {
        if (_artist == value)
          return;
        _artist = value;
        OnPropertyChanged("Artist");
      }
    }

    /// <summary>
    /// An Year of a track represented by this view model
    /// </summary>
    public int AlbumYear {
      get {
        return _year;
      }
      private set {
        if (_year == value)
          return;
        _year = value;
        OnPropertyChanged("AlbumYear");
      }
    }

    public Bitmap AlbumCover {
      get {
        return _albumCover;
      }
      private set {
        if (_albumCover == value)
          return;
        _albumCover = value;
        OnPropertyChanged("AlbumCover");
      }
    }

    public bool IsPlayed {
      get { return _isPlayed; }
      // Internal setter: only code in this assembly marks which track is playing.
      internal set {
        if (value == _isPlayed)
          return;
        _isPlayed = value;
        OnPropertyChanged("IsPlayed");
      }
    }

    public TimeSpan Duration {
      get {
        return _duration;
      }
    }

    /// <summary>
    /// Downloaded part of a track
    /// </summary>
    public TimeSpan DownloadedDuration {
      get {
        return _downloadedDuration;
      }
      // Nothing in this class assigns DownloadedDuration or Position, so both stay at zero here.
      private set {
        if (value == _downloadedDuration)
          return;
        _downloadedDuration = value;
        OnPropertyChanged("DownloadedDuration");
      }
    }

    /// <summary>
    /// Playing track's position
    /// </summary>
    public TimeSpan Position {
      get {
        return _position;
      }
      private set {
        if (value == _position)
          return;
        _position = value;
        OnPropertyChanged("Position");
      }
    }


    /// <summary>
    /// Command to start/pause a track
    /// </summary>
    public ICommand PlayPauseCommand {
      get {
        if (_playPauseCommand == null)
          _playPauseCommand = new DelegateCommand(PlayPauseCommandExecute);

        return _playPauseCommand;
      }
    }

    /// <summary>
    /// Command to download a track
    /// </summary>
    public ICommand DownloadCommand {
      get {
        if (_downloadCommand == null)
          _downloadCommand = new DelegateCommand(DownloadCommandExecute);

        return _downloadCommand;
      }
    }

    /// <summary>
    /// Command to be executed when artist name clicked in a playlist
    /// </summary>
    public ICommand ArtistNameClickedCommand {
      get {
        if (_artistNameClickedCommand == null)
          _artistNameClickedCommand = new DelegateCommand(ArtistNameClickedExecute);

        return _artistNameClickedCommand;
      }
    }

    /// <summary>
    /// Command to be executed when album name clicked in a playlist
    /// </summary>
    public ICommand AlbumNameClickedCommand {
      get {
        if (_albumNameClickedCommand == null)
          _albumNameClickedCommand = new DelegateCommand(AlbumNameClickedExecute);

        return _albumNameClickedCommand;
      }
    }

    public ICommand AddToPlaylistCommand {
      get {
        if (_addToPlaylistCommand == null)
          _addToPlaylistCommand = new DelegateCommand(AddToPlaylistExecute);

        return _addToPlaylistCommand;
      }
    }

    /// <summary>
    /// Returns a track object represented by this view model
    /// </summary>
    public SolraVio.Interface.Track NativeTrack {
      get
      {
        // Reads through to the model on every get; nothing is cached.
        return _trackModel.NativeTrack;
      }
    }


      /// <summary>
    /// Track model object representing this view model
    /// </summary>
    public Track TrackModel {
      get {
        return _trackModel;
      }
    }

    /// <summary>
    /// Words which will be higlighted in Represenatation field.
    /// </summary>
    public IEnumerable<string> WordsToHighlight
    {
      get
      {
        return _wordsToHighlight;
      }
      set
      {
        if (_wordsToHighlight == value)
          return;
        _wordsToHighlight = value;
        OnPropertyChanged("WordsToHighlight");
      }
    }


    /// <summary>
    /// Command to switch track video version to the next one
    /// </summary>
    public ICommand NextVideoVersionCommand { get; set;}

    /// <summary>
    /// Command to switch track video version to the previous one
    /// </summary>
    public ICommand PreviousVideoVersionCommand { get; set; }
    #endregion


    #region Public events
    public event EventHandler DownloadRequest;

    /// <summary>
    /// Fires on add request
    /// </summary>
    public event EventHandler AddToPlaylistRequest;

    /// <summary>
    /// Fires on play button clicked
    /// </summary>
    public event EventHandler PlayPauseRequest;

    /// <summary>
    /// Fires when artist name clicked in a playlist
    /// </summary>
    public event EventHandler ArtistNameClicked;

    /// <summary>
    /// Fires when album name clicked in a playlist
    /// </summary>
    public event EventHandler AlbumNameClicked;
    #endregion

    #region Private methods
    /// <summary>
    /// Invokes required handles to signify play/pause request
    /// </summary>
    private void PlayPauseCommandExecute() {
      if (PlayPauseRequest != null)
        PlayPauseRequest(this, new EventArgs());
    }

    /// <summary>
    /// Invokes required handlers to signify downloading request
    /// </summary>
    private void DownloadCommandExecute() {
      if (DownloadRequest != null)
        DownloadRequest(this, new EventArgs());
    }

    /// <summary>
    /// Invokes related event handlers to signify that artist name was clicked.
    /// </summary>
    private void ArtistNameClickedExecute() {
      if (ArtistNameClicked != null)
        ArtistNameClicked(this, new EventArgs());
    }

    /// <summary>
    /// Invokes related event handlers to signify that album name was clicked.
    /// </summary>
    private void AlbumNameClickedExecute()
    {
      if (AlbumNameClicked != null)
        AlbumNameClicked(this, new EventArgs());
    }

    /// <summary>
    /// Invokes related event handlers to signify track adding to playlist request
    /// </summary>
    private void AddToPlaylistExecute() {
      if (AddToPlaylistRequest != null)
        AddToPlaylistRequest(this, new EventArgs());
    }

    /// <summary>
    /// Called when related model's property changed for updating view model related properties
    /// </summary>
    /// <param name="sender">Property changed issuer.</param>
    /// <param name="args">A <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
    private void OnTrackModelPropertyChanged(object sender, PropertyChangedEventArgs args) {
      // Queued on the dispatcher because the model may raise the event off the UI thread. The args
      // are read inside the lambda, after the queue runs.
      GlobalDispatcher.Instance.BeginInvoke(new Action(() => {
        string propertyName = args.PropertyName;
        // When Artist or Album is replaced, a handler is added to the new object and the old one
        // is never detached. Setting either to null leaves the previous names shown, because the
        // Update methods skip null.
        if (propertyName == "Name") Name = _trackModel.Name;
        else if (propertyName == "Artist") { if (_trackModel.Artist != null) _trackModel.Artist.PropertyChanged += OnRelatedArtistPropertyChanged; UpdateArtistInfo(); }
        else if (propertyName == "Album") { if (_trackModel.Album != null) _trackModel.Album.PropertyChanged += OnRelatedAlbumPropertyChanged; UpdateAlbumInfo(); }
      }));
    }

    /// <summary>
    /// Called when related model's <see cref="Track.Artist"/> property is changed
    /// </summary>
    /// <param name="sender">Property changed issuer</param>
    /// <param name="args">A <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
    private void OnRelatedArtistPropertyChanged(object sender, PropertyChangedEventArgs args) {
      GlobalDispatcher.Instance.BeginInvoke(new Action(UpdateArtistInfo));
    }

    /// <summary>
    /// Called when related model's <see cref="Track.Album"/> property is changed
    /// </summary>
    /// <param name="sender">Property changed issuer</param>
    /// <param name="args">A <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
    private void OnRelatedAlbumPropertyChanged(object sender, PropertyChangedEventArgs args) {
      GlobalDispatcher.Instance.BeginInvoke(new Action(UpdateAlbumInfo));
    }

    /// <summary>
    /// Updates artist info
    /// </summary>
    private void UpdateArtistInfo() {
      if (_trackModel.Artist != null)
        Artist = _trackModel.Artist.Name;
    }

    /// <summary>
    /// Updates album info
    /// </summary>
    private void UpdateAlbumInfo() {
      if (_trackModel.Album != null) {
        Album = _trackModel.Album.Name;
        AlbumYear = _trackModel.Album.Year;
        
        // Unlike PlaylistTrackViewModel, the cover is used unscaled, and a missing cover always
        // gets the one default thumbnail.
        if (_trackModel.Album.Cover != null) {
          AlbumCover = _trackModel.Album.Cover;
        }
        else
        {
          AlbumCover = Resources.track_thumb;
        }
      }
    }
    #endregion
  }
}
