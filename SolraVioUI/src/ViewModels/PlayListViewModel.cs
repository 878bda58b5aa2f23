/*
 * Wraps a Playlist model for binding: it mirrors the model's Name and its Tracks collection as
 * PlaylistTrackViewModel items, and passes user actions upward as events. The constructor
 * subscribes to the model's PropertyChanged and Tracks.CollectionChanged, then builds one track
 * view model per existing track. Later adds, removes and moves in the model reach Tracks through
 * SafeInsert, SafeRemove and SafeMove, which hand the change to GlobalDispatcher. Each track view
 * model receives the playlist's current version commands, and its PlayPauseRequest is routed into
 * TrackPlayPauseRequest. Through the Mediator, selecting a track announces SelectionInPlaylist,
 * and a SelectionInSearchResaults message clears SelectedTrack.
 */
using SolraVio.Playback.Playlists;
using SolraVio.Tools;
using Common.Commands;
using Common.Mediator;
using Common.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace SolraVio.UI.ViewModels
{
  /// <summary>
  /// View model for Playlist model
  /// </summary>
  public class PlayListViewModel : ViewModelBase
  {
    #region Private members
    /// <summary>
    /// Playlist model refrence
    /// </summary>
    private readonly Playlist _playlistModel;

    /// <summary>
    /// Playlist's name
    /// </summary>
    private string _name;

    /// <summary>
    /// Is this a place where a user can create a new playlist
    /// </summary>
    private bool _isNewPlaylist;

    /// <summary>
    /// Is this playlist currently playing
    /// </summary>
    private bool _isPlayed;

    private readonly Guid _guid;

    private PlaylistTrackViewModel _selectedTrack;

    private DelegateCommand _deleteCommand;

    private ICommand _nextVideoVersionCommand;

    private ICommand _previousVideoVersionCommand;
    #endregion


    #region Constructors
    /// <summary>
    /// Initialize view model
    /// </summary>
    /// <param name="playlistModel">Playlist model object whose state this view model will represent.</param>
    public PlayListViewModel(Playlist playlistModel)
    {
      if (playlistModel == null)
        throw new ArgumentNullException("playlistModel");

      _playlistModel = playlistModel;
      _playlistModel.PropertyChanged += OnModelPropertyChanged;
      _playlistModel.Tracks.CollectionChanged += OnModelTracksChanged;

      // _tracks must exist before InitializeTracks runs, because that method adds through the
      // Tracks getter, which returns this field.
      _tracks = new ObservableCollection<PlaylistTrackViewModel>();
      _name = playlistModel.Name;
      _guid = _playlistModel.Guid;

      // SelectionLost runs whenever SelectionInSearchResaults is sent, clearing this playlist's
      // selected track.
      Mediator<ViewModelMessage>.Instance.Register(SelectionLost, ViewModelMessage.SelectionInSearchResaults);

      InitializeTracks();
    }


    #endregion

    #region Public properties
    /// <summary>
    /// Playlist's name
    /// </summary>
    public string Name
    {
      get
      {
        return _name;
      }
      set
      {
        // The equality guard also ends the round trip with the model. This setter writes
        // _playlistModel.Name, and if the model then reports Name changed, OnModelPropertyChanged
        // sets Name to the same value and the setter returns here.
        if (value == _name)
          return;

        _name = value;
        _playlistModel.Name = _name;
        OnPropertyChanged("Name");
      }
    }

    /// <summary>
    /// Is this a place where a user can create a new playlist
    /// </summary>
    public bool IsNewPlaylist
    {
      get
      {
        return _isNewPlaylist;
      }
      set
      {
        if (_isNewPlaylist == value)
          return;

        _isNewPlaylist = value;
        OnPropertyChanged("IsNewPlaylist");
      }
    }

    /// <summary>
    /// Is this playlist currently playing
    /// </summary>
    public bool IsPlayed
    {
      get
      {
        return _isPlayed;
      }
      set
      {
        if (_isPlayed == value)
          return;

        _isPlayed = value;
        OnPropertyChanged("IsPlayed");
      }
    }

    public Guid Guid
    {
      get
      {
        return _guid;
      }
    }

    public PlaylistTrackViewModel SelectedTrack
    {
      get
      {
        return _selectedTrack;
      }
      set
      {
        if (_selectedTrack == value)
          return;
        _selectedTrack = value;

        // Only a non-null selection is announced, so clearing the selection, as SelectionLost
        // does, sends no SelectionInPlaylist message.
        if (_selectedTrack != null)
          Mediator<ViewModelMessage>.Instance.NotifyColleagues(ViewModelMessage.SelectionInPlaylist);
        
        OnPropertyChanged("SelectedTrack");
      }
    }

    /// <summary>
    /// Raised by DeleteCommand with this view model as sender; this class removes nothing itself.
    /// </summary>
    public event EventHandler DeleteRequest;

    public DelegateCommand DeleteCommand
    {
      get
      {
        if(_deleteCommand == null)
          _deleteCommand = new DelegateCommand(DeleteExecute);

        return _deleteCommand;
      }
    }

    public Playlist PlaylistModel
    {
      get
      {
        return _playlistModel;
      }
    }
    #endregion

    #region Public events
    /// <summary>
    /// Fires when track's play button clicked
    /// </summary>
    public event EventHandler TrackPlayPauseRequest;
    #endregion
    #region Tracks
    ObservableCollection<PlaylistTrackViewModel> _tracks;

    public ObservableCollection<PlaylistTrackViewModel> Tracks
    {
      get
      {
        return _tracks;
      }
    }


    /// <summary>
    /// Command to switch track video version to the next one
    /// </summary>
    public ICommand NextVideoVersionCommand
    {
      get 
      { 
        return _nextVideoVersionCommand;
      }
      set
      {
        if (_nextVideoVersionCommand == value)
          return;

        _nextVideoVersionCommand = value;

        // Tracks already present receive the new command here. Tracks created later copy it in
        // InitializeTracks or OnModelTracksChanged, so every track view model holds the playlist's
        // current command.
        foreach (PlaylistTrackViewModel viewModel in Tracks)
        {
          viewModel.NextVideoVersionCommand = NextVideoVersionCommand;
        }

        OnPropertyChanged("NextVideoVersionCommand");
      }
    }


    /// <summary>
    /// Command to switch track video version to the previous one
    /// </summary>
    public ICommand PreviousVideoVersionCommand
    {
      get 
      { 
        return _previousVideoVersionCommand;
      }
      set
      {
        if (_previousVideoVersionCommand == value)
          return;

        _previousVideoVersionCommand = value;

        foreach (PlaylistTrackViewModel viewModel in Tracks)
        {
          viewModel.PreviousVideoVersionCommand = PreviousVideoVersionCommand;
        }

        OnPropertyChanged("PreviousVideoVersionCommand");
      }
    }

    #region Private methods
    /// <summary>
    /// Runs once from the constructor, while both version commands are still null. The initial
    /// tracks therefore get their commands only when the setters later push them.
    /// </summary>
    private void InitializeTracks()
    {
      foreach (var track in _playlistModel.Tracks)
      {
        PlaylistTrackViewModel viewModel = new PlaylistTrackViewModel(track);
        viewModel.PlayPauseRequest += OnTrackPlayPauseRequest;
        viewModel.NextVideoVersionCommand = NextVideoVersionCommand;
        viewModel.PreviousVideoVersionCommand = PreviousVideoVersionCommand;
        Tracks.Add(viewModel);  
      }
    }


    /// <summary>
    /// Only Add, Remove and Move are handled. Other actions, such as Replace or Reset, leave Tracks
    /// unchanged.
    /// </summary>
    private void OnModelTracksChanged(object sender, NotifyCollectionChangedEventArgs args)
    {
      if (args.Action == NotifyCollectionChangedAction.Add)
      {
        // i offsets each new item from NewStartingIndex, so a multi-item add keeps its order:
        // three tracks added at index 2 are inserted at 2, 3 and 4.
        int i = 0;
        foreach (PlaylistTrack newTrack in args.NewItems)
        {
          PlaylistTrackViewModel viewModel = new PlaylistTrackViewModel(newTrack);
          viewModel.PlayPauseRequest += OnTrackPlayPauseRequest;
          viewModel.NextVideoVersionCommand = NextVideoVersionCommand;
          viewModel.PreviousVideoVersionCommand = PreviousVideoVersionCommand;
          SafeInsert(args.NewStartingIndex + i, viewModel);
          ++i;
        }
      }
      if (args.Action == NotifyCollectionChangedAction.Remove)
      {
        foreach (PlaylistTrack track in args.OldItems)
        {
          // Matches by TrackModel reference and takes the first hit; a model track with no view
          // model is skipped. PlayPauseRequest is detached before removal so the removed item no
          // longer forwards play requests.
          PlaylistTrackViewModel trackInView = Tracks.FirstOrDefault(item => item.TrackModel == track);
          if (trackInView != null)
          {
            trackInView.PlayPauseRequest -= OnTrackPlayPauseRequest;
            SafeRemove(trackInView);
          }
        }
      }
      if (args.Action == NotifyCollectionChangedAction.Move)
      {
        SafeMove(args.OldStartingIndex, args.NewStartingIndex);
      }
    }



    private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      if (args.PropertyName == "Name")
        Name = _playlistModel.Name;
    }


    /// <summary>
    /// Forwards the original sender, so TrackPlayPauseRequest listeners receive the clicked
    /// PlaylistTrackViewModel, not this playlist.
    /// </summary>
    private void OnTrackPlayPauseRequest(object sender, EventArgs args)
    {
      if (TrackPlayPauseRequest != null)
        TrackPlayPauseRequest(sender, args);
    }

    private void DeleteExecute()
    {
      if (DeleteRequest != null)
        DeleteRequest(this, new EventArgs());
    }

    private void SelectionLost(object sender)
    {
      if (SelectedTrack != null)
        SelectedTrack = null;
    }

    void SafeInsert(int index, PlaylistTrackViewModel viewModel)
    {
      // The lambda captures index and viewModel at call time. The collection itself changes only
      // when the action passed to BeginInvoke runs.
      GlobalDispatcher.Instance.BeginInvoke(new Action(() => Tracks.Insert(index, viewModel)));
    }

    void SafeRemove(PlaylistTrackViewModel viewModel)
    {
      GlobalDispatcher.Instance.BeginInvoke(new Action(() => Tracks.Remove(viewModel)));
    }

    void SafeMove(int oldIndex, int newIndex)
    {
      GlobalDispatcher.Instance.BeginInvoke(new Action(() => Tracks.Move(oldIndex, newIndex)));
    }
        #endregion
    #endregion
  }
}
