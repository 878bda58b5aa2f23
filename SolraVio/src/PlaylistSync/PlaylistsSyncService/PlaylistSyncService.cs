/*
 * Exposes the logged-in account's playlists through the sync service, taking the login state,
 * account name and session token from the account manager at each call. Reading gives a revision
 * along with the playlists; writing passes that revision back so that a write based on stale data
 * is refused rather than applied.
 */
using System.Collections.Generic;
using SolraVio.PlaylistSync.AccountManagement;
using SolraVio.PlaylistSync.RemotePlaylists;
using SolraVio.PlaylistSync.ServiceClient;

namespace SolraVio.PlaylistSync.PlaylistsSyncService
{
    /// <summary>
    /// The playlists of the logged-in account, read and written through the sync service.
    /// </summary>
    public class PlaylistSyncService : IRemotePlaylistsService
    {
        private readonly IConnectionProvider _connectionProvider;
        private readonly Manager _accountManager;

        public PlaylistSyncService(IConnectionProvider connectionProvider, Manager accountManager)
        {
            _connectionProvider = connectionProvider;
            _accountManager = accountManager;
        }

        public bool IsAvailable
        {
            get { return _accountManager.IsLoggedIn; }
        }

        public string AccountName
        {
            get { return _accountManager.UserLogin; }
        }

        public List<RemotePlaylist> GetPlaylists(out int revision)
        {
            // The token is read from the manager at call time, so after a logout it is sent as
            // null.
            var reply = _connectionProvider.Post("playlists/get", new { token = _accountManager.SessionToken });
            revision = (int)reply["revision"];
            // ToObject maps each JSON playlist through RemotePlaylist's JsonProperty names guid,
            // name and tracks.
            return reply["playlists"].ToObject<List<RemotePlaylist>>();
        }

        public bool PutPlaylists(List<RemotePlaylist> playlists, int revision)
        {
            try
            {
                _connectionProvider.Post("playlists/put", new { token = _accountManager.SessionToken, revision, playlists });
                return true;
            }
            catch (SyncServiceOperationFailedException exception)
            {
                // Only Conflict turns into false, so a caller can tell a stale revision from a
                // real failure. Any other status, such as Unauthorized, is rethrown with its stack
                // kept.
                if (exception.ResponseCode == System.Net.HttpStatusCode.Conflict)
                    return false;
                throw;
            }
        }
    }
}
