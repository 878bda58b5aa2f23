// Stand-in for the audio engine (the BASS library) under SolraVio.BassPlayer.BassPlayerWrapper.
// The engine is a sound device, which cannot be had here. This one opens a file or URL, takes the
// length from the media with TagLib (a URL is first downloaded to a temporary file), and moves
// the position with a clock while playing; pause, stop, seek, volume and the end of the stream
// behave as the engine's. It makes no sound.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;

namespace AudioEngine
{
    /// <summary>
    /// One opened stream. Ended is raised on a timer thread when the position reaches the length.
    /// </summary>
    public class AudioChannel : IDisposable
    {
        private readonly object _sync = new object();
        private readonly Stopwatch _clock = new Stopwatch();
        private readonly Timer _endTimer;
        private readonly string _tempFile;
        private TimeSpan _start;
        private double _volume = 1;
        private bool _isDisposed;

        /// <summary>
        /// Opens a file path or an http URL. Throws when the media cannot be had or read.
        /// </summary>
        public AudioChannel(string fileOrUrl)
        {
            string file = fileOrUrl;
            string mimeType = null;
            if (fileOrUrl.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                fileOrUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                string extension = Path.GetExtension(new Uri(fileOrUrl).AbsolutePath);
                _tempFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
                using (var client = new WebClient())
                {
                    client.DownloadFile(fileOrUrl, _tempFile);
                    // A stream URL often has no extension; its type is then the reply's.
                    if (extension.Length == 0)
                        mimeType = (client.ResponseHeaders[HttpResponseHeader.ContentType] ?? string.Empty).Split(';')[0].Trim();
                }
                file = _tempFile;
            }

            try
            {
                using (var media = mimeType != null ? TagLib.File.Create(file, mimeType, TagLib.ReadStyle.Average) : TagLib.File.Create(file))
                    Length = media.Properties.Duration;
            }
            catch (Exception)
            {
                DeleteTempFile();
                throw;
            }
            _endTimer = new Timer(OnEnd);
        }

        /// <summary>
        /// Raised once each time the stream plays to its end.
        /// </summary>
        public event EventHandler Ended;

        public TimeSpan Length { get; private set; }

        public bool IsPlaying
        {
            get
            {
                lock (_sync)
                    return _clock.IsRunning;
            }
        }

        public TimeSpan Position
        {
            get
            {
                lock (_sync)
                {
                    var position = _start + _clock.Elapsed;
                    return position > Length ? Length : position;
                }
            }
        }

        /// <summary>
        /// 0..1; kept, though nothing is heard.
        /// </summary>
        public double Volume
        {
            get { return _volume; }
            set { _volume = Math.Max(0, Math.Min(1, value)); }
        }

        /// <summary>
        /// Plays from the position; from the start when the stream had ended.
        /// </summary>
        public void Play()
        {
            lock (_sync)
            {
                if (_isDisposed || _clock.IsRunning)
                    return;
                if (_start >= Length)
                    _start = TimeSpan.Zero;
                _clock.Restart();
                _endTimer.Change(Length - _start, Timeout.InfiniteTimeSpan);
            }
        }

        public void Pause()
        {
            lock (_sync)
            {
                if (!_clock.IsRunning)
                    return;
                _start = Position;
                _clock.Reset();
                _endTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Stops and goes back to the start.
        /// </summary>
        public void Stop()
        {
            lock (_sync)
            {
                _clock.Reset();
                _start = TimeSpan.Zero;
                if (!_isDisposed)
                    _endTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Positions outside the stream are clamped to it.
        /// </summary>
        public void Seek(TimeSpan position)
        {
            lock (_sync)
            {
                if (position < TimeSpan.Zero)
                    position = TimeSpan.Zero;
                if (position > Length)
                    position = Length;
                _start = position;
                if (_clock.IsRunning)
                {
                    _clock.Restart();
                    _endTimer.Change(Length - _start, Timeout.InfiniteTimeSpan);
                }
            }
        }

        private void OnEnd(object state)
        {
            lock (_sync)
            {
                if (_isDisposed || !_clock.IsRunning)
                    return;
                // A timer may fire a little early; it is set again for the rest.
                var rest = Length - (_start + _clock.Elapsed);
                if (rest > TimeSpan.Zero)
                {
                    _endTimer.Change(rest + TimeSpan.FromMilliseconds(1), Timeout.InfiniteTimeSpan);
                    return;
                }
                _clock.Reset();
                _start = Length;
            }
            var handler = Ended;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            lock (_sync)
            {
                if (_isDisposed)
                    return;
                _isDisposed = true;
                _clock.Reset();
                _endTimer.Dispose();
            }
            DeleteTempFile();
        }

        private void DeleteTempFile()
        {
            try
            {
                if (_tempFile != null && File.Exists(_tempFile))
                    File.Delete(_tempFile);
            }
            catch (IOException)
            {
            }
        }
    }
}
