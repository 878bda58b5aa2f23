/*
 * Plays a video token by loading its page into the web control once and then tracking the position
 * with a stopwatch instead of reading it from the page. Play(token) resets everything, loads the
 * page on the control's dispatcher thread, takes the duration from the token and starts the clock.
 * After that, Play, Pause, Stop and Seek act only on the stopwatch, the offset and a half-second
 * timer. While the clock runs, the timer announces Position and ends playback at the duration.
 * Volume is stored and announced but not passed to the page.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using Awesomium.Windows.Controls;
using SolraVio.Interface;

namespace SolraVio.Playback.Web
{
    /// <summary>
    /// Plays a video token in the web view: the token's page is loaded into the control and
    /// plays there. The position is the seek point plus the time played since; Finished is
    /// raised once it reaches the token's duration.
    /// </summary>
    public class WebTrackTokenPlayer : ITrackTokenPlayer
    {
        private readonly WebControl _webControl;
        /// <summary>
        /// Measures the time played since the last Seek or Stop, and its running state is what
        /// IsPlaying reports.
        /// </summary>
        private readonly Stopwatch _clock = new Stopwatch();
        /// <summary>
        /// Created with no due time, so it does not fire until Play calls Change.
        /// </summary>
        private readonly Timer _timer;
        private TimeSpan _duration;
        /// <summary>
        /// Position set by the last Seek, and zero after Stop.
        /// </summary>
        private TimeSpan _offset;
        private double _volume = 1;
        private bool _isBusy;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler Finished;
        public event EventHandler<ErrorEventArgs> ErrorOccurred;

        public WebTrackTokenPlayer(WebControl webControl)
        {
            _webControl = webControl;
            _timer = new Timer(OnTick);
        }

        public bool IsPlaying
        {
            get { return _clock.IsRunning; }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
        }

        public TimeSpan Position
        {
            // Capped at the duration, so a Seek to 90 s on a 100 s token followed by 15 s of play
            // reads 100 s, not 105 s.
            get { return _offset + _clock.Elapsed < _duration ? _offset + _clock.Elapsed : _duration; }
        }

        public TimeSpan Duration
        {
            get { return _duration; }
        }

        /// <summary>
        /// The page loads the whole video, so what is loaded is the duration.
        /// </summary>
        public TimeSpan Downloaded
        {
            get { return _duration; }
        }

        public double Volume
        {
            get { return _volume; }
            set
            {
                if (_volume != value)
                {
                    _volume = value;
                    OnPropertyChanged("Volume");
                }
            }
        }

        /// <summary>
        /// Loads the token's page into the web view. A token without a page address raises
        /// ErrorOccurred.
        /// </summary>
        public void Play(ITrackToken token)
        {
            // Clears the clock and offset so the new token starts from zero.
            Stop();
            var trackToken = token as TrackToken;
            // Only TrackToken carries a page address, so any other ITrackToken implementation
            // raises the same error as a missing address.
            if (trackToken == null || string.IsNullOrEmpty(trackToken.Url))
            {
                if (ErrorOccurred != null)
                {
                    ErrorOccurred(this, new ErrorEventArgs(new ArgumentException("The token has no page to play.")));
                }
                return;
            }
            _isBusy = true;
            OnPropertyChanged("IsBusy");
            // Invoke waits, so the page load has run on the control's own thread before the
            // duration is set, whichever thread called Play.
            _webControl.Dispatcher.Invoke(new Action(() => _webControl.LoadURL(trackToken.Url)));
            // A zero duration leaves Play() unable to start the clock.
            _duration = TimeSpan.FromSeconds(trackToken.Duration);
            _isBusy = false;
            OnPropertyChanged("IsBusy");
            OnPropertyChanged("Duration");
            Play();
        }

        public void Play()
        {
            // Does nothing while already playing or when no duration is known.
            if (_duration > TimeSpan.Zero && !_clock.IsRunning)
            {
                _clock.Start();
                // The first tick comes 500 ms after the start, then every 500 ms.
                _timer.Change(500, 500);
                OnPropertyChanged("IsPlaying");
            }
        }

        public void Pause()
        {
            if (_clock.IsRunning)
            {
                _clock.Stop();
                _timer.Change(Timeout.Infinite, Timeout.Infinite);
                OnPropertyChanged("IsPlaying");
            }
        }

        public void Stop()
        {
            Pause();
            // Pause alone keeps the elapsed time so that a later Play resumes, but Reset returns
            // Position to the offset.
            _clock.Reset();
            _offset = TimeSpan.Zero;
            OnPropertyChanged("Position");
        }

        public void Seek(TimeSpan position)
        {
            _offset = position;
            if (_clock.IsRunning)
            {
                // Restart drops the time played before the seek, so Position continues from the
                // new offset, and Reset keeps it there while paused.
                _clock.Restart();
            }
            else
            {
                _clock.Reset();
            }
            OnPropertyChanged("Position");
        }

        /// <summary>
        /// Runs on a thread-pool thread, so PropertyChanged and Finished are raised off the UI
        /// thread.
        /// </summary>
        private void OnTick(object state)
        {
            OnPropertyChanged("Position");
            if (Position >= _duration)
            {
                // Stopping first halts the timer, so Finished is raised once, and handlers see
                // IsPlaying false and Position zero.
                Stop();
                if (Finished != null)
                {
                    Finished(this, EventArgs.Empty);
                }
            }
        }

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
