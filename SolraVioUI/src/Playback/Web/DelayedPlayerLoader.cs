using System;
using System.ComponentModel;
using SolraVio.Interface;

namespace SolraVio.Playback.Web
{
    /// <summary>
    /// Asks for the player that does the work.
    /// </summary>
    public delegate void PlayerTargetRequestHandler(object sender, out ITrackTokenPlayer target);

    /// <summary>
    /// Stands for a player that is made only when it is first needed, so the web view is not
    /// created until a video plays. Until then it is stopped and keeps the volume it is given.
    /// </summary>
    public class DelayedPlayerLoader : ITrackTokenPlayer
    {
        private ITrackTokenPlayer _target;
        private double _volume = 1;

        /// <summary>
        /// Raised once, on the first Play of a token, to get the real player.
        /// </summary>
        public event PlayerTargetRequestHandler PlayerTargetRequest;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler Finished;
        public event EventHandler<ErrorEventArgs> ErrorOccurred;

        public bool IsPlaying
        {
            get { return _target != null && _target.IsPlaying; }
        }

        public bool IsBusy
        {
            get { return _target != null && _target.IsBusy; }
        }

        public TimeSpan Position
        {
            get { return _target != null ? _target.Position : TimeSpan.Zero; }
        }

        public TimeSpan Duration
        {
            get { return _target != null ? _target.Duration : TimeSpan.Zero; }
        }

        public TimeSpan Downloaded
        {
            get { return _target != null ? _target.Downloaded : TimeSpan.Zero; }
        }

        public double Volume
        {
            get { return _target != null ? _target.Volume : _volume; }
            set
            {
                _volume = value;
                if (_target != null)
                {
                    _target.Volume = value;
                }
            }
        }

        public void Play(ITrackToken token)
        {
            if (_target == null)
            {
                ITrackTokenPlayer target;
                PlayerTargetRequest(this, out target);
                Attach(target);
            }
            _target.Play(token);
        }

        public void Play()
        {
            if (_target != null)
            {
                _target.Play();
            }
        }

        public void Pause()
        {
            if (_target != null)
            {
                _target.Pause();
            }
        }

        public void Stop()
        {
            if (_target != null)
            {
                _target.Stop();
            }
        }

        public void Seek(TimeSpan position)
        {
            if (_target != null)
            {
                _target.Seek(position);
            }
        }

        /// <summary>
        /// Passes the real player's events on as this player's own.
        /// </summary>
        private void Attach(ITrackTokenPlayer target)
        {
            _target = target;
            _target.Volume = _volume;
            _target.PropertyChanged += (sender, e) =>
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, e);
                }
            };
            _target.Finished += (sender, e) =>
            {
                if (Finished != null)
                {
                    Finished(this, e);
                }
            };
            _target.ErrorOccurred += (sender, e) =>
            {
                if (ErrorOccurred != null)
                {
                    ErrorOccurred(this, e);
                }
            };
        }
    }
}
