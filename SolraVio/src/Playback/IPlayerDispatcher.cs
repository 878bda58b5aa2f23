using System.Collections.Generic;
using SolraVio.Interface;

namespace SolraVio.Playback
{
    /// <summary>
    /// Finds sources for a track with the content searchers and plays them on the player registered
    /// for their content-provider id. PropertyChanged also names "CurrentPlayer".
    /// </summary>
    public interface IPlayerDispatcher : ITrackPlayer
    {
        /// <summary>
        /// Kept by reference: searchers added to the list later are used too.
        /// </summary>
        List<ISearcher> ContentSearchers { get; set; }

        /// <summary>
        /// Players by content-provider id; kept by reference.
        /// </summary>
        Dictionary<object, ITrackTokenPlayer> Players { get; set; }

        /// <summary>
        /// The player of the source being played; null before the first.
        /// </summary>
        ITrackTokenPlayer CurrentPlayer { get; }
    }
}
