using Newtonsoft.Json.Linq;

namespace SolraVio.PlaylistSync.ServiceClient
{
    /// <summary>
    /// Sends requests to the playlist-sync service.
    /// </summary>
    public interface IConnectionProvider
    {
        /// <summary>
        /// Posts the body as JSON to the operation path under the service's base URL and returns
        /// the reply. Blocks until the reply comes.
        /// </summary>
        /// <exception cref="SyncServiceOperationFailedException">The service refused the operation.</exception>
        JObject Post(string operation, object body);
    }
}
