using System.ComponentModel;

namespace SolraVio.Playback
{
    /// <summary>
    /// A player that found several sources (versions) for the track and can switch between them.
    /// PropertyChanged names: "HasNextVersion", "HasPreviousVersion".
    /// </summary>
    public interface IMultiVersionTrackPlayer : INotifyPropertyChanged
    {
        bool HasNextVersion { get; }

        bool HasPreviousVersion { get; }

        void NextVersion();

        void PreviousVersion();
    }
}
