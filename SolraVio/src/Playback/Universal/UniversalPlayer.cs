/*
 * Each Play bumps a request counter under the lock, closes the current engine and hands the token
 * to a pool thread. That thread resolves the URL, opens a fresh engine outside the lock and swaps
 * it in only if the counter still matches. Stop also bumps the counter, so a load still running is
 * discarded when it finishes. Events are raised from the caller's thread, the loading pool thread,
 * the timer and the engine's Ended callback.
 */
using System;
using System.ComponentModel;
using System.Threading;
using NLog;
using SolraVio.BassPlayer;
using SolraVio.Interface;

namespace SolraVio.Playback.Universal
{
    /// <summary>
    /// Plays local files, media URLs and video-site pages (through the parser) on the audio engine.
    /// A source is loaded on a pool thread; while playing, "Position" is raised four times a second.
    /// </summary>
    public class UniversalPlayer : ITrackTokenPlayer
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// 250 ms, which gives four Position events a second.
        /// </summary>
        private static readonly TimeSpan PositionInterval = TimeSpan.FromMilliseconds(250);

        /// <summary>
        /// Guards _engine and _request; events are raised outside it.
        /// </summary>
        private readonly object _sync = new object();
        private readonly HybridYoutubeParser _parser;
        /// <summary>
        /// Replaced on each successful load, and the old engine is disposed under the lock.
        /// </summary>
        private BassPlayerWrapper _engine = new BassPlayerWrapper();
        /// <summary>
        /// Built with no due time, so it stays idle until Play or Load starts it.
        /// </summary>
        private readonly Timer _positionTimer;
        /// <summary>
        /// Number of the latest Play or Stop; a load carrying a different number has been
        /// superseded.
        /// </summary>
        private int _request;
        private bool _isBusy;

        public UniversalPlayer(HybridYoutubeParser parser)
        {
            if (parser == null)
                throw new ArgumentNullException("parser");

            _parser = parser;
            _positionTimer = new Timer(o => OnPropertyChanged("Position"));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler Finished;

        public event EventHandler<ErrorEventArgs> ErrorOccurred;

        public bool IsPlaying
        {
            get
            {
                lock (_sync)
                    return _engine.IsPlaying;
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            private set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    OnPropertyChanged("IsBusy");
                }
            }
        }

        public TimeSpan Position
        {
            get
            {
                lock (_sync)
                    return _engine.Position;
            }
        }

        public TimeSpan Duration
        {
            get
            {
                lock (_sync)
                    return _engine.Duration;
            }
        }

        /// <summary>
        /// A source is loaded whole before it plays, so this is its duration.
        /// </summary>
        public TimeSpan Downloaded
        {
            get { return Duration; }
        }

        public double Volume
        {
            // Load copies this value to the new engine, so the volume carries over to the next
            // source.
            get { return _engine.Volume; }
            set
            {
                lock (_sync)
                    _engine.Volume = value;
            }
        }

        /// <summary>
        /// Loads the token's Url and plays it. ErrorOccurred is raised when it cannot be loaded;
        /// a token played meanwhile replaces it.
        /// </summary>
        public void Play(ITrackToken token)
        {
            int request;
            lock (_sync)
            {
                // For example, two quick Play calls get 1 and 2; when load 1 finishes, 1 differs
                // from 2, so its engine is disposed without playing.
                request = ++_request;
                // The old source closes at once, so nothing plays while the new one loads.
                _engine.Close();
            }
            _positionTimer.Change(Timeout.Infinite, Timeout.Infinite);
            IsBusy = true;
            OnStateChanged();

            // Any other ITrackToken becomes null, which Load reports through ErrorOccurred.
            var trackToken = token as TrackToken;
            // request is captured now, before a later Play or Stop can change _request.
            ThreadPool.QueueUserWorkItem(o => Load(request, trackToken));
        }

        public void Play()
        {
            lock (_sync)
                _engine.Play();
            // Checked after the call, so the timer starts only if the engine is actually playing.
            if (IsPlaying)
                _positionTimer.Change(PositionInterval, PositionInterval);
            OnPropertyChanged("IsPlaying");
        }

        public void Pause()
        {
            lock (_sync)
                _engine.Pause();
            _positionTimer.Change(Timeout.Infinite, Timeout.Infinite);
            OnPropertyChanged("IsPlaying");
            OnPropertyChanged("Position");
        }

        /// <summary>
        /// Stops at the start of the source and drops a source still loading.
        /// </summary>
        public void Stop()
        {
            lock (_sync)
            {
                // Bumped so a load still running sees a newer request and drops its engine.
                ++_request;
                _engine.Stop();
            }
            _positionTimer.Change(Timeout.Infinite, Timeout.Infinite);
            IsBusy = false;
            OnPropertyChanged("IsPlaying");
            OnPropertyChanged("Position");
        }

        public void Seek(TimeSpan position)
        {
            lock (_sync)
                _engine.Seek(position);
            OnPropertyChanged("Position");
        }

        private void Load(int request, TrackToken token)
        {
            try
            {
                if (token == null || string.IsNullOrEmpty(token.Url))
                    throw new ArgumentException("The token has no Url");

                // Video-site pages are first resolved to a media URL; a failure there ends in the
                // catch like any other.
                string url = _parser.CanParse(token.Url) ? _parser.GetMediaUrl(token.Url) : token.Url;
                // Opened aside, so that the controls are not held up while a URL loads.
                var engine = new BassPlayerWrapper { Volume = Volume };
                engine.Open(url);
                lock (_sync)
                {
                    // Superseded by a later Play or Stop: the new engine is discarded, IsBusy
                    // stays as that call left it and no event is raised.
                    if (request != _request)
                    {
                        engine.Dispose();
                        return;
                    }
                    _engine.Dispose();
                    _engine = engine;
                    // Only this engine's end is forwarded; OnEngineEnded compares the sender with
                    // _engine.
                    _engine.Ended += OnEngineEnded;
                    _engine.Play();
                }
                _positionTimer.Change(PositionInterval, PositionInterval);
                IsBusy = false;
                OnStateChanged();
            }
            catch (Exception e)
            {
                lock (_sync)
                {
                    // A superseded load fails silently, so errors of an old request never reach
                    // the current one.
                    if (request != _request)
                        return;
                }
                _logger.Warn("Cannot play {0}: {1}", token != null ? token.Url : null, e.Message);
                IsBusy = false;
                var handler = ErrorOccurred;
                if (handler != null)
                    handler(this, new ErrorEventArgs(e));
            }
        }

        private void OnEngineEnded(object sender, EventArgs args)
        {
            // An engine swapped out meanwhile may still report its end; ignoring it keeps Finished
            // for the current source.
            if (sender != _engine)
                return;
            _positionTimer.Change(Timeout.Infinite, Timeout.Infinite);
            OnStateChanged();
            var handler = Finished;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised together because all four values change when a source is opened, started,
        /// replaced or ended.
        /// </summary>
        private void OnStateChanged()
        {
            OnPropertyChanged("IsPlaying");
            OnPropertyChanged("Duration");
            OnPropertyChanged("Downloaded");
            OnPropertyChanged("Position");
        }

        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
