using System;
using System.Net;

namespace SolraVio.PlaylistSync.ServiceClient
{
    /// <summary>
    /// The playlist-sync service answered an operation with an error status.
    /// </summary>
    public class SyncServiceOperationFailedException : Exception
    {
        private readonly HttpStatusCode _responseCode;

        public SyncServiceOperationFailedException(HttpStatusCode responseCode)
            : base("The sync service answered " + (int)responseCode + " " + responseCode)
        {
            _responseCode = responseCode;
        }

        /// <summary>
        /// The status the service answered with, e.g. Unauthorized for a wrong login or password.
        /// </summary>
        public HttpStatusCode ResponseCode
        {
            get { return _responseCode; }
        }
    }
}
