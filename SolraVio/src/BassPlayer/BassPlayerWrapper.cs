using System;
using System.Collections.Generic;
using AudioEngine;

namespace SolraVio.BassPlayer
{
    /// <summary>
    /// The audio engine behind one player: one opened stream at a time, from a file or a URL.
    /// Ended is raised on an engine thread.
    /// </summary>
    public class BassPlayerWrapper : IDisposable
    {
        /// <summary>
        /// The audio file extensions the engine plays, with the dot, in any case.
        /// </summary>
        public static readonly HashSet<string> SupportedAudioFileFormats = new HashSet<string>(
            new[] { ".mp3", ".aac", ".wma", ".ogg", ".m4a", ".mp4", ".wav", ".aiff", ".m4b", ".mp2", ".mp1",
                    ".ape", ".mpc", ".m4r", ".spx", ".flac" },
            StringComparer.OrdinalIgnoreCase);

        private AudioChannel _channel;
        private double _volume = 1;

        public event EventHandler Ended;

        public bool IsPlaying
        {
            get { return _channel != null && _channel.IsPlaying; }
        }

        public TimeSpan Position
        {
            get { return _channel != null ? _channel.Position : TimeSpan.Zero; }
        }

        public TimeSpan Duration
        {
            get { return _channel != null ? _channel.Length : TimeSpan.Zero; }
        }

        /// <summary>
        /// 0..1; kept for the streams opened later.
        /// </summary>
        public double Volume
        {
            get { return _volume; }
            set
            {
                _volume = value;
                if (_channel != null)
                    _channel.Volume = value;
            }
        }

        /// <summary>
        /// Closes the stream that was open and opens the file or URL, which for a URL means loading
        /// it whole. Throws when it cannot be opened.
        /// </summary>
        public void Open(string fileOrUrl)
        {
            Close();
            var channel = new AudioChannel(fileOrUrl) { Volume = _volume };
            channel.Ended += OnChannelEnded;
            _channel = channel;
        }

        public void Play()
        {
            if (_channel != null)
                _channel.Play();
        }

        public void Pause()
        {
            if (_channel != null)
                _channel.Pause();
        }

        public void Stop()
        {
            if (_channel != null)
                _channel.Stop();
        }

        public void Seek(TimeSpan position)
        {
            if (_channel != null)
                _channel.Seek(position);
        }

        public void Close()
        {
            if (_channel == null)
                return;
            _channel.Ended -= OnChannelEnded;
            _channel.Dispose();
            _channel = null;
        }

        public void Dispose()
        {
            Close();
        }

        private void OnChannelEnded(object sender, EventArgs args)
        {
            // The end of a stream closed meanwhile is not passed on.
            if (sender != _channel)
                return;
            var handler = Ended;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
