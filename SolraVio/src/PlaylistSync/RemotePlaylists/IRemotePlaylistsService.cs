using System.Collections.Generic;

namespace SolraVio.PlaylistSync.RemotePlaylists
{
    /// <summary>
    /// The playlists of the user's account on the sync service.
    /// </summary>
    public interface IRemotePlaylistsService
    {
        /// <summary>
        /// Whether the playlists can be reached now, that is whether the user is logged in.
        /// </summary>
        bool IsAvailable { get; }

        /// <summary>
        /// Login of the account the playlists belong to.
        /// </summary>
        string AccountName { get; }

        /// <summary>
        /// Gets the account's playlists with their revision.
        /// </summary>
        List<RemotePlaylist> GetPlaylists(out int revision);

        /// <summary>
        /// Replaces the account's playlists, if they are still at the given revision. Returns false
        /// when they changed in between; then nothing is written.
        /// </summary>
        bool PutPlaylists(List<RemotePlaylist> playlists, int revision);
    }
}
