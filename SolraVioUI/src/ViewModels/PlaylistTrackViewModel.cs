/*
 * Presents one PlaylistTrack for display by copying the model's name, duration, album, year,
 * artist and a cover thumbnail into bindable properties with private setters. The constructor
 * subscribes to the model's PropertyChanged and fills the properties through
 * GlobalDispatcher.Invoke. Every later model change, whatever property it names, reruns the full
 * UpdateTrackInfo through BeginInvoke, and the setters' equality guards raise PropertyChanged only
 * for values that differ. Play requests leave as the PlayPauseRequest event, while deletion acts
 * directly on the model's playlist.
 */
using SolraVio.Models;
using SolraVio.Playback.Playlists;
using SolraVio.Tools;
using SolraVio.UI.Properties;
using Common.Commands;
using Common.ViewModels;
using System;
using System.Drawing;
using System.Windows.Input;
using System.ComponentModel;

namespace SolraVio.UI.ViewModels
{
  public class PlaylistTrackViewModel : ViewModelBase
	{
    #region Private members
    private string _name;
    private string _albumName;
    private string _artistName;
    private int _albumYear;
    private bool _isPlayed = false;
    private Bitmap _albumCover;
    private TimeSpan _duration;

    private DelegateCommand _playPauseCommand;
    private DelegateCommand _deleteCommand;

    private readonly PlaylistTrack _trackModel;
    #endregion


    #region Constructors
    public PlaylistTrackViewModel(PlaylistTrack trackModel)
    {
      if (trackModel == null)
        throw new ArgumentNullException("trackModel");

      _trackModel = trackModel;
      _trackModel.PropertyChanged += OnTrackModelPropertyChanged;

      GlobalDispatcher.Instance.Invoke(new Action(UpdateTrackInfo));
    }
    #endregion

    #region Public properties
    public string Name
    {
      get
      {
        return _name;
      }
      private set
      {
        if (value == _name)
          return;
        _name = value;
        OnPropertyChanged("Name");
      }
    }

    public TimeSpan Duration
    {
      get
      {
        return _duration;
      }
      private set
      {
        if (_duration == value)
          return;
        _duration = value;
        OnPropertyChanged("Duration");
      }
    }

    public string ArtistName
    {
      get
      {
        return _artistName;
      }
      private set
      {
        if (_artistName == value)
          return;
        _artistName = value;
        OnPropertyChanged("ArtistName");
      }
    }

    public string AlbumName
    {
      get
      {
        return _albumName;
      }
      private set
      {
        if (_albumName == value)
          return;
        _albumName = value;
        OnPropertyChanged("AlbumName");
      }
    }

    public int AlbumYear
    {
      get
      {
        return _albumYear;
      }
      private set
      {
        if (_albumYear == value)
          return;
        _albumYear = value;
        OnPropertyChanged("AlbumYear");
      }
    }

    public Bitmap AlbumCover
    {
      get
      {
        return _albumCover;
      }
      private set
      {
        if (_albumCover == value)
          return;
        _albumCover = value;
        OnPropertyChanged("AlbumCover");
      }
    }

    public ICommand PlayPauseCommand
    {
      get
      {
        if (_playPauseCommand == null)
          _playPauseCommand = new DelegateCommand(PlayPauseCommandExecute);

        return _playPauseCommand;
      }
    }

    public ICommand DeleteCommand
    {
      get
      {
        if (_deleteCommand == null)
          _deleteCommand = new DelegateCommand(DeleteCommandExecute);

        return _deleteCommand;
      }
    }

    /// <summary>
    /// PlayListViewModel assigns this from its own NextVideoVersionCommand; this class never sets
    /// it.
    /// </summary>
    public ICommand NextVideoVersionCommand { get; set; }

    public ICommand PreviousVideoVersionCommand { get; set; }

    public PlaylistTrack TrackModel
    {
      get
      {
        return _trackModel;
      }
    }

    /// <summary>
    /// Only code in this assembly can set it, and nothing in this class does.
    /// </summary>
    public bool IsPlayed
    {
      get { return _isPlayed; }
      internal set
      {
        if (_isPlayed == value)
          return;
        _isPlayed = value;
        OnPropertyChanged("IsPlayed");
      }
    }
    #endregion

    #region Public events
    /// <summary>
    /// Fires on play button clicked
    /// </summary>
    public event EventHandler PlayPauseRequest;
    #endregion

    #region Private methods
    /// <summary>
    /// Ignores which property changed and refreshes everything, so a change to any single field
    /// also reruns the cover handling.
    /// </summary>
    private void OnTrackModelPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      GlobalDispatcher.Instance.BeginInvoke(new Action(UpdateTrackInfo));
    }


    private void UpdateTrackInfo()
    {
      Name = _trackModel.Name;
      Duration = _trackModel.Duration;
      AlbumName = _trackModel.AlbumName;
      AlbumYear = _trackModel.AlbumYear;

      // A model cover is passed with a 30 by 30 target size to ImageTools.FitImage, and the result
      // replaces any placeholder. If the model later has no cover, the current image is kept,
      // because the placeholder branch runs only while AlbumCover is null.
      if (_trackModel.AlbumCover != null)
      {
        AlbumCover = ImageTools.FitImage(_trackModel.AlbumCover, new Size(30, 30));
      }
      else if (AlbumCover == null)
      {
        // With no cover, a coloured placeholder is picked at random once, so the thumbnail keeps
        // its colour on later refreshes.
        Random random = new Random();

        // Next(0, 8) returns 0 to 7 because the upper bound is exclusive, so the default branch is
        // never reached.
        switch (random.Next(0, 8))
        {          
          case 0:
            AlbumCover = Resources.track_thumb_green;
            break;

          case 1:
            AlbumCover = Resources.track_thumb_lightblue;
            break;

          case 2:
            AlbumCover = Resources.track_thumb_lightgreen;
            break;

          case 3:
            AlbumCover = Resources.track_thumb_pink;
            break;

          case 4:
            AlbumCover = Resources.track_thumb_purple;
            break;

          case 5:
            AlbumCover = Resources.track_thumb_red;
            break;

          case 6:
            AlbumCover = Resources.track_thumb_sandy;
            break;

          case 7:
            AlbumCover = Resources.track_thumb_yellow;
            break;

          default:
            AlbumCover = Resources.track_thumb;
            break;
        }
      }

      // ArtistName is assigned last, after the cover handling; like the other setters, it raises
      // PropertyChanged only when the value differs.
      ArtistName = _trackModel.ArtistName;
    }


		private void PlayPauseCommandExecute()
    {
      // Sends this view model as sender, and PlayListViewModel passes that sender on unchanged
      // through TrackPlayPauseRequest.
      if(PlayPauseRequest != null)
        PlayPauseRequest(this, new EventArgs());
    }


    private void DeleteCommandExecute()
    {
      // Deletes by removing the model from its playlist's Tracks. PlayListViewModel observes that
      // collection and drops the matching view model in its Remove branch. A track with no
      // playlist is left alone.
      if(_trackModel.Playlist != null)
        _trackModel.Playlist.Tracks.Remove(_trackModel);
    }
    #endregion
  }
}
