using System;
using System.Xml.Linq;
using Newtonsoft.Json;

namespace SolraVio.PlaylistSync.RemotePlaylists
{
    /// <summary>
    /// The data of a playlist track that is synced: a track of the music-info service, or a local
    /// file when <see cref="FilePath"/> is set.
    /// </summary>
    public class RemoteTrack
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("artist")]
        public string ArtistName { get; set; }

        [JsonProperty("album")]
        public string AlbumName { get; set; }

        [JsonProperty("year")]
        public int AlbumYear { get; set; }

        [JsonProperty("duration")]
        public TimeSpan Duration { get; set; }

        [JsonProperty("file")]
        public string FilePath { get; set; }

        /// <summary>
        /// Whether the other holds the same track.
        /// </summary>
        public bool Matches(RemoteTrack other)
        {
            return other != null && Name == other.Name && ArtistName == other.ArtistName
                   && AlbumName == other.AlbumName && Duration == other.Duration && FilePath == other.FilePath;
        }

        public XElement ToXml()
        {
            return new XElement("Track",
                                new XAttribute("Name", Name ?? string.Empty),
                                new XAttribute("Artist", ArtistName ?? string.Empty),
                                new XAttribute("Album", AlbumName ?? string.Empty),
                                new XAttribute("Year", AlbumYear),
                                new XAttribute("Duration", Duration),
                                new XAttribute("File", FilePath ?? string.Empty));
        }

        public static RemoteTrack FromXml(XElement element)
        {
            return new RemoteTrack
            {
                Name = (string)element.Attribute("Name"),
                ArtistName = (string)element.Attribute("Artist"),
                AlbumName = (string)element.Attribute("Album"),
                AlbumYear = (int)element.Attribute("Year"),
                Duration = (TimeSpan)element.Attribute("Duration"),
                FilePath = NullIfEmpty((string)element.Attribute("File"))
            };
        }

        private static string NullIfEmpty(string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }
}
