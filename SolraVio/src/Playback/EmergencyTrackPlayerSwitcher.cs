/*
 * Puts two token players behind one ITrackTokenPlayer and sends each call to the one picked by the
 * emergency flag. Both players' events are hooked once in the constructor and filtered by sender,
 * so subscribers only hear from the active player. The first error from the primary is not passed
 * on; instead it flips the flag and replays the last token on the fallback. Only that error
 * handler sets the flag, and only to true, so after the switch every call goes to the fallback.
 */
using System;
using System.ComponentModel;
using SolraVio.Interface;

namespace SolraVio.Playback
{
    /// <summary>
    /// Plays on the primary player until it fails; then the failed token is played on the fallback,
    /// which plays everything from then on (IsEmergencyMode). Only the active player's changes, end
    /// and errors are passed on.
    /// </summary>
    public class EmergencyTrackPlayerSwitcher : ITrackTokenPlayer
    {
        private readonly ITrackTokenPlayer _primary;
        private readonly ITrackTokenPlayer _fallback;
        /// <summary>
        /// The last token given to Play(token), kept so the fallback can replay it after a failure;
        /// null until the first such call.
        /// </summary>
        private ITrackToken _token;
        private bool _isEmergencyMode;

        public EmergencyTrackPlayerSwitcher(ITrackTokenPlayer primary, ITrackTokenPlayer fallback)
        {
            if (primary == null)
                throw new ArgumentNullException("primary");
            if (fallback == null)
                throw new ArgumentNullException("fallback");

            _primary = primary;
            _fallback = fallback;
            // Both players stay hooked for the object's lifetime; the handlers compare the sender
            // with Active rather than rewiring on the switch.
            foreach (var player in new[] { _primary, _fallback })
            {
                player.PropertyChanged += OnPlayerPropertyChanged;
                player.Finished += OnPlayerFinished;
                player.ErrorOccurred += OnPlayerError;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler Finished;

        public event EventHandler<ErrorEventArgs> ErrorOccurred;

        public bool IsEmergencyMode
        {
            get { return _isEmergencyMode; }
            private set
            {
                if (_isEmergencyMode != value)
                {
                    _isEmergencyMode = value;
                    OnPropertyChanged("IsEmergencyMode");
                }
            }
        }

        public bool IsPlaying
        {
            get { return Active.IsPlaying; }
        }

        public bool IsBusy
        {
            get { return Active.IsBusy; }
        }

        public TimeSpan Position
        {
            get { return Active.Position; }
        }

        public TimeSpan Duration
        {
            get { return Active.Duration; }
        }

        public TimeSpan Downloaded
        {
            get { return Active.Downloaded; }
        }

        public double Volume
        {
            get { return Active.Volume; }
            set
            {
                // Set on both players so the fallback already has the level when it takes over.
                _primary.Volume = value;
                _fallback.Volume = value;
            }
        }

        private ITrackTokenPlayer Active
        {
            get { return _isEmergencyMode ? _fallback : _primary; }
        }

        public void Play(ITrackToken token)
        {
            // Stored before playing, so an error raised while Play runs still finds the token to
            // replay.
            _token = token;
            Active.Play(token);
        }

        public void Play()
        {
            Active.Play();
        }

        public void Pause()
        {
            Active.Pause();
        }

        public void Stop()
        {
            Active.Stop();
        }

        public void Seek(TimeSpan position)
        {
            Active.Seek(position);
        }

        private void OnPlayerError(object sender, ErrorEventArgs args)
        {
            // The flag is set before the fallback plays, so Active already names the fallback when
            // its events arrive during Play.
            if (sender == _primary && !_isEmergencyMode)
            {
                _primary.Stop();
                IsEmergencyMode = true;
                if (_token != null)
                    _fallback.Play(_token);
                return;
            }

            // An error from the primary after the switch is dropped here because the primary is no
            // longer Active.
            var handler = ErrorOccurred;
            if (sender == Active && handler != null)
                handler(this, args);
        }

        private void OnPlayerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (sender == Active)
                OnPropertyChanged(args.PropertyName);
        }

        private void OnPlayerFinished(object sender, EventArgs args)
        {
            var handler = Finished;
            if (sender == Active && handler != null)
                handler(this, EventArgs.Empty);
        }

        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
