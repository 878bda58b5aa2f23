using System;
using System.ComponentModel;
using SolraVio.Interface;

namespace SolraVio.Playback
{
    /// <summary>
    /// A player of one source at a time: the transport controls, the state, and the end and error
    /// of what it plays. PropertyChanged names: "IsPlaying", "IsBusy", "Position", "Duration",
    /// "Downloaded". Events may come on any thread.
    /// </summary>
    public interface IPlayer : INotifyPropertyChanged
    {
        bool IsPlaying { get; }

        /// <summary>
        /// True while a source is being found or loaded.
        /// </summary>
        bool IsBusy { get; }

        TimeSpan Position { get; }

        TimeSpan Duration { get; }

        /// <summary>
        /// How much of the source is loaded.
        /// </summary>
        TimeSpan Downloaded { get; }

        /// <summary>
        /// 0..1.
        /// </summary>
        double Volume { get; set; }

        /// <summary>
        /// Resumes what was paused.
        /// </summary>
        void Play();

        void Pause();

        void Stop();

        void Seek(TimeSpan position);

        /// <summary>
        /// Raised when the source has played to its end.
        /// </summary>
        event EventHandler Finished;

        /// <summary>
        /// Raised when the source cannot be found, loaded or played.
        /// </summary>
        event EventHandler<ErrorEventArgs> ErrorOccurred;
    }
}
