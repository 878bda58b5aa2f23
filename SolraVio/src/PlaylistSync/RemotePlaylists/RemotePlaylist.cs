/*
 * Serialized to and from the sync service's JSON under the lowercase names guid, name and tracks.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SolraVio.PlaylistSync.RemotePlaylists
{
    /// <summary>
    /// A playlist as the sync service keeps it.
    /// </summary>
    public class RemotePlaylist
    {
        public RemotePlaylist()
        {
            // Tracks starts empty rather than null, so an insert into a new playlist works at
            // once.
            Tracks = new List<RemoteTrack>();
        }

        [JsonProperty("guid")]
        public Guid Guid { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("tracks")]
        public List<RemoteTrack> Tracks { get; set; }
    }
}
