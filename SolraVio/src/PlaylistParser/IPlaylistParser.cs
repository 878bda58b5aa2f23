using System;
using System.Collections.ObjectModel;
using SolraVio.LocalMusicStorage;

namespace SolraVio.PlaylistParser
{
    /// <summary>
    /// Turns a playlist file or a list of audio files into local tracks, off the calling thread.
    /// </summary>
    public interface IPlaylistParser
    {
        /// <summary>
        /// The tracks found so far, added one by one as parsing goes, on the parsing thread.
        /// </summary>
        ObservableCollection<LocalTrack> Tracks { get; }

        /// <summary>
        /// Raised on the parsing thread once every track is in Tracks.
        /// </summary>
        event Action<object> Completed;

        /// <summary>
        /// Raised on the parsing thread, instead of Completed, when the input cannot be read.
        /// </summary>
        event EventHandler<PlaylistParserErrorOccurredEventArgs> ErrorOccurred;

        /// <summary>
        /// Starts parsing on a pool thread and returns at once.
        /// </summary>
        void Start();
    }
}
