using SolraVio.Playback.Playlists;

namespace SolraVio.Playback
{
    /// <summary>
    /// Plays a playlist track, finding a source for it.
    /// </summary>
    public interface ITrackPlayer : IPlayer
    {
        void Play(PlaylistTrack track);
    }
}
