/*
 * Exposes a playlist player to a WPF view as bindable properties and commands, and saves shuffle,
 * repeat and volume choices to user settings. Player property changes are queued on the global
 * dispatcher; each queued change copies the player's current value into a view-model property,
 * which then raises its own change notifications. Properties computed from others (LeftTime,
 * Progress, DownloadProgress) have no field and are re-announced by the setters of their inputs.
 * Seeking is a two-step sequence: SeekBeginCommand pauses and remembers whether playback was
 * running, and SeekEndCommand jumps to a percentage of the track and resumes if needed.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Common.Commands;
using Common.ViewModels;
using SolraVio.Playback;
using SolraVio.Playback.Playlists;
using SolraVio.Tools;
using SolraVio.UI.Settings;

namespace SolraVio.UI.ViewModels
{
	public class PlayerControlsViewModel : ViewModelBase
	{
		private TimeSpan _duration;
		private TimeSpan _downloaded;
		private TimeSpan _position;
		private string _artistName;
		private string _trackName;

		private bool _isPlayed;
		private bool _isShuffle;
		private bool _isRepeat;
		private bool _isBusy;
		private bool _isSilent;
		private bool _isAllowLoopPlaylist;
		/// <summary>
		/// Set by SeekBeginCommandExecute and cleared by SeekEndCommandExecute once it resumes
		/// playback.
		/// </summary>
		private bool _needResumeAfterSeek;

		private double _volume;


		private DelegateCommand _playCommand;
		private DelegateCommand _pauseCommand;
		private DelegateCommand _nextCommand;
		private DelegateCommand _previousCommand;
		private DelegateCommand _seekBeginCommand;
		private DelegateCommand<double> _seekEndCommand;

		private readonly PlaylistPlayer _player;


		public PlayerControlsViewModel( PlaylistPlayer player )
		{
			if( player == null )
				throw new ArgumentNullException( "player" );

			_player = player;
			_player.PropertyChanged += PlayerPropertyChanged;

			// These go through the setters, so the values are also written to the player. Settings
			// are saved again only when a value differs from the default false.
			IsRepeat = UserSettings.Instance.IsRepeat;
			IsShuffle = UserSettings.Instance.IsShuffle;

			// The volume is stored directly without touching the player; it reaches the player
			// when the player reports a "TrackPlayer" change.
			_volume = UserSettings.Instance.VolumeLevel;
			// Silent until the player reports a non-null CurrentTrack.
			_isSilent = true;
		}


		public string ArtistName
		{
			get { return _artistName; }
			private set
			{
				if( _artistName == value )
					return;

				_artistName = value;
				OnPropertyChanged( "ArtistName" );
			}
		}

		public string TrackName
		{
			get { return _trackName; }
			private set
			{
				if( _trackName == value )
					return;

				_trackName = value;
				OnPropertyChanged( "TrackName" );
			}
		}

		public bool IsPlayed
		{
			get { return _isPlayed; }
			private set
			{
				if( _isPlayed == value )
					return;

				_isPlayed = value;
				OnPropertyChanged( "IsPlayed" );
			}
		}

		public bool IsShuffle
		{
			get { return _isShuffle; }
			set
			{
				if( _isShuffle == value )
					return;

				_isShuffle = value;
				// When the player itself raised the change, this write-back sees an equal value.
				// The equality check above then stops the update from going round in a loop.
				_player.IsShuffle = value;
				
				UserSettings.Instance.IsShuffle = _isShuffle;
				UserSettings.Instance.SaveToRegistry();
				
				OnPropertyChanged( "IsShuffle" );
			}
		}

		public bool IsRepeat
		{
			get { return _isRepeat; }
			set
			{
				if( _isRepeat == value )
					return;

				_isRepeat = value;
				_player.IsRepeat = value;

				UserSettings.Instance.IsRepeat = _isRepeat;
				UserSettings.Instance.SaveToRegistry();

				OnPropertyChanged( "IsRepeat" );
			}
		}

		public bool IsBusy
		{
			get { return _isBusy; }
			set
			{
				if( _isBusy == value )
					return;

				_isBusy = value;
				OnPropertyChanged( "IsBusy" );
			}
		}

		public bool IsSilent
		{
			get { return _isSilent; }
			set
			{
				if( _isSilent == value )
					return;

				_isSilent = value;
				OnPropertyChanged( "IsSilent" );
			}
		} // IsSilent

		public bool IsAllowLoopPlaylist
		{
			get { return _isAllowLoopPlaylist; }
			set
			{
				if( _isAllowLoopPlaylist == value )
					return;

				_isAllowLoopPlaylist = value;
				OnPropertyChanged( "IsAllowLoopPlaylist" );
			}
		}

		public TimeSpan Duration
		{
			get { return _duration; }
			set
			{
				if( _duration == value )
					return;

				// Every property computed from Duration is announced here too, so bindings to
				// those properties refresh.
				_duration = value;
				OnPropertyChanged( "Duration" );
				OnPropertyChanged( "LeftTime" );
				OnPropertyChanged( "DownloadProgress" );
				OnPropertyChanged( "Progress" );
			}
		}

		public TimeSpan Downloaded
		{
			get { return _downloaded; }
			set
			{
				if ( _downloaded == value )
					return;

				_downloaded = value;
				OnPropertyChanged( "Downloaded" );
				OnPropertyChanged( "LeftTime" );
				OnPropertyChanged( "DownloadProgress" );
			}
		}

		public TimeSpan Position
		{
			get { return _position; }
			set
			{
				if( _position == value )
					return;

				_position = value;
				OnPropertyChanged( "Position" );
				OnPropertyChanged( "LeftTime" );
				OnPropertyChanged( "Progress" );
			}
		}

		public TimeSpan LeftTime
		{
			// Clamped so a position past the end shows zero rather than a negative time.
			get { return Duration >= Position ? Duration - Position : TimeSpan.Zero; }
		} // LeftTime

		public double Progress
		{
			get
			{
				// Percentage in 0–100; for example, a position of 30 s in a 120 s track gives 25.
				// An empty duration gives 0 instead of dividing by zero.
				return Duration >= Position && Duration != TimeSpan.Zero
					       ? Position.TotalSeconds / Duration.TotalSeconds * 100
					       : 0;
			}
		} // Progress

		public double DownloadProgress
		{
			get
			{
				// This passes whenever Downloaded exceeds Duration by at most one second, so the
				// result can go slightly above 100. For example, 200.5 s downloaded of 200 s gives
				// 100.25, while 201.5 s gives 0.
				if ( Duration >= Downloaded + TimeSpan.FromSeconds( 1 )
					|| Duration >= Downloaded - TimeSpan.FromSeconds( 1 )
					 )
				{
					if ( Duration != TimeSpan.Zero )
						return Downloaded.TotalSeconds / Duration.TotalSeconds * 100;
				}

				return 0;
			}
		} // DownloadProgress

		public double Volume
		{
			get { return _volume; } 
			set
			{
				// The check compares the raw input, so a repeated out-of-range value such as 150
				// is clamped and saved again each time.
				if( _volume == value )
					return;

				_volume = value;

				if ( _volume > 100 )
					_volume = 100;
				else if ( _volume < 0 )
					_volume = 0;

				// The player takes a 0–1 scale; for example, 75 becomes 0.75.
				_player.Volume = _volume / 100;

				UserSettings.Instance.VolumeLevel = _volume;
				UserSettings.Instance.SaveToRegistry();

				OnPropertyChanged( "Volume" );
			}
		}

		public PlaylistTrack CurrentTrack
		{
			get { return _player.CurrentTrack; }
		} // CurrentTrack


		public void Play( PlaylistTrack track = null )
		{
			if( track == null )
				_player.Play( null );
			else
				_player.Play( track );
		}

		public void Pause()
		{
			_player.Pause();
		}

		public void Next( bool loopPlaylist )
		{
			// Looping is passed on only when the playlist has tracks; otherwise false is always
			// sent.
			if( _player.Playlist != null && _player.Playlist.Tracks.Count > 0 )
				_player.Next(loopPlaylist);
			else
				_player.Next( false );
		} // Next

		public void Previous( bool loopPlaylist )
		{
			if( _player.Playlist != null && _player.Playlist.Tracks.Count > 0 )
				_player.Previous(loopPlaylist);
			else
				_player.Previous( false );
		}

		public void Seek( TimeSpan time )
		{
			_player.Seek( time );
		}

		public void Reset()
		{
			_player.Reset();
		}


		public ICommand PlayCommand
		{
			// Each command is created on first access and the same instance is returned
			// afterwards.
			get { return _playCommand ?? ( _playCommand = new DelegateCommand( PlayCommandExecute ) ); }
		}

		public ICommand PauseCommand
		{
			get { return _pauseCommand ?? ( _pauseCommand = new DelegateCommand( PauseCommandExecute ) ); }
		} // PauseCommand

		public ICommand NextCommand
		{
			get { return _nextCommand ?? ( _nextCommand = new DelegateCommand( NextCommandExecute ) ); }
		}

		public ICommand PreviousCommand
		{
			get { return _previousCommand ?? ( _previousCommand = new DelegateCommand( PreviousCommandExecute ) ); }
		}

		public ICommand SeekEndCommand
		{
			get { return _seekEndCommand ?? ( _seekEndCommand = new DelegateCommand<double>( SeekEndCommandExecute ) ); }
		}

		public ICommand SeekBeginCommand
		{
			get { return _seekBeginCommand ?? ( _seekBeginCommand = new DelegateCommand( SeekBeginCommandExecute ) ); }
		}


		private void PlayerPropertyChanged( object sender, PropertyChangedEventArgs args )
		{
			// Runs on the dispatcher rather than on the raising thread. The player's value is read
			// when the queued action runs, not when the event fired.
			GlobalDispatcher.Instance.BeginInvoke( new Action( () =>
				{
					switch( args.PropertyName )
					{
						case "IsPlayed":
							IsPlayed = _player.IsPlayed;
							break;

						case "TrackPosition":
							Position = _player.TrackPosition;
							break;

						case "TrackDuration":
							Duration = _player.TrackDuration;
							break;

						case "TrackDownloaded":
							Downloaded = _player.TrackDownloaded;
							break;

						case "IsShuffle":
							IsShuffle = _player.IsShuffle;
							break;

						case "IsRepeat":
							IsRepeat = _player.IsRepeat;
							break;

						case "IsBusy":
							IsBusy = _player.IsBusy;
							break;

						case "TrackPlayer":
							// Reapplies the stored volume, since this view model holds the volume
							// level the player must use.
							_player.Volume = Volume / 100;
							break;

						case "CurrentTrack":
							if( _player.CurrentTrack != null )
							{
								ArtistName = _player.CurrentTrack.ArtistName;
								TrackName = _player.CurrentTrack.Name;
								IsSilent = false;
							}
							else
							{
								ArtistName = "";
								TrackName = "";
								IsSilent = true;
							}

							// CurrentTrack has no setter here, so it is announced explicitly after
							// the name fields are updated.
							OnPropertyChanged( "CurrentTrack" );
							break;
					} // switch
				} ) );
		} // PlayerPropertyChanged


		private void PlayCommandExecute()
		{
			_player.Play( null );
		}

		private void PauseCommandExecute()
		{
			_player.Pause();
		}

		private void NextCommandExecute()
		{
			if( _player.Playlist != null && _player.Playlist.Tracks.Count > 0 )
				_player.Next( IsAllowLoopPlaylist );
			else
				_player.Next( false );

			// Starts playback after moving to another track, but only if playback had stopped and
			// a track is now current.
			if( !_player.IsPlayed && _player.CurrentTrack != null )
				_player.Play( null );
		}

		private void PreviousCommandExecute()
		{
			if( _player.Playlist != null && _player.Playlist.Tracks.Count > 0 )
				_player.Previous( IsAllowLoopPlaylist );
			else
				_player.Previous( false );

			if( !_player.IsPlayed && _player.CurrentTrack != null )
				_player.Play( null );
		}

		private void SeekEndCommandExecute( double position )
		{
			// With no duration there is nothing to seek into. In that case the remembered resume
			// flag stays set and playback stays paused.
			if( Duration == TimeSpan.Zero )
				return;

			// The position is a slider percentage; for example, 25 on a 240 s track seeks to 60 s.
			if( position < 0 )
				position = 0;
			else if( position > 100 )
				position = 100;

			_player.Seek( TimeSpan.FromSeconds( Duration.TotalSeconds * position / 100 ) );

			if( _needResumeAfterSeek )
			{
				_needResumeAfterSeek = false;
				// Resumes only if SeekBeginCommandExecute found the player running.
				Play();
			}
		} // SeekEndCommandExecute

		private void SeekBeginCommandExecute()
		{
			// Must run before Pause so the state from before the drag is captured.
			_needResumeAfterSeek = IsPlayed;
			Pause();
		}
	}
}
