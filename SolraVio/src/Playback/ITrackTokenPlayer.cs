using SolraVio.Interface;

namespace SolraVio.Playback
{
    /// <summary>
    /// Plays a source found by a content searcher.
    /// </summary>
    public interface ITrackTokenPlayer : IPlayer
    {
        void Play(ITrackToken token);
    }
}
