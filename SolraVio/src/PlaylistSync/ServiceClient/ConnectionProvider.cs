/*
 * Sends each operation's body as UTF-8 JSON to the operation path resolved against the configured
 * base URL. It blocks on the reply and returns it parsed as a JSON object. A non-success status
 * becomes SyncServiceOperationFailedException.
 */
using System;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolraVio.Misc;

namespace SolraVio.PlaylistSync.ServiceClient
{
    /// <summary>
    /// Talks to the playlist-sync service at the base URL of the program's settings
    /// (<see cref="ServiceUrls.PlaylistSync"/>).
    /// </summary>
    public class ConnectionProvider : IConnectionProvider
    {
        /// <summary>
        /// One client is shared by every instance and call. A request still running after 30
        /// seconds is cancelled, and .Result surfaces that inside an AggregateException.
        /// </summary>
        private static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public JObject Post(string operation, object body)
        {
            var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            // Uri(base, relative) replaces the base's last segment unless the base ends in '/': a
            // base ending in api/ with account/login gives api/account/login.
            using (var response = _client.PostAsync(new Uri(new Uri(ServiceUrls.PlaylistSync), operation), content).Result)
            {
                if (!response.IsSuccessStatusCode)
                    throw new SyncServiceOperationFailedException(response.StatusCode);

                return JObject.Parse(response.Content.ReadAsStringAsync().Result);
            }
        }
    }
}
