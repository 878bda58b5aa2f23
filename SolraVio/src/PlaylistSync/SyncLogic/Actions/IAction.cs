using System.Collections.Generic;
using System.Xml.Linq;
using SolraVio.PlaylistSync.RemotePlaylists;

namespace SolraVio.PlaylistSync.SyncLogic.Actions
{
    /// <summary>
    /// A change made to the local playlists, kept in the action log until it is in the account.
    /// </summary>
    public interface IAction
    {
        /// <summary>
        /// Makes the change in the account's playlists. A change whose playlist or track is no
        /// longer there is skipped.
        /// </summary>
        void Apply(List<RemotePlaylist> playlists);

        /// <summary>
        /// The action as an element named after its type, for the log file.
        /// </summary>
        XElement ToXml();

        /// <summary>
        /// Reads the action back from its element.
        /// </summary>
        void ReadXml(XElement element);
    }
}
