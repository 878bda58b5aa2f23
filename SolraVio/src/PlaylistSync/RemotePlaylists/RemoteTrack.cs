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
        /// Whether the other is the same track: the same file, or the same name, artist and album
        /// (a local file's tags and a track's duration may be read later).
        /// </summary>
        public bool Matches(RemoteTrack other)
        {
            if (other == null)
                return false;
            if (FilePath != null || other.FilePath != null)
                return FilePath == other.FilePath;

            return Same(Name, other.Name) && Same(ArtistName, other.ArtistName) && Same(AlbumName, other.AlbumName);
        }

        private static bool Same(string first, string second)
        {
            return (first ?? string.Empty) == (second ?? string.Empty);
        }

        public XElement ToXml()
        {
            return new XElement("Track",
                                Attribute("Name", Name),
                                Attribute("Artist", ArtistName),
                                Attribute("Album", AlbumName),
                                new XAttribute("Year", AlbumYear),
                                new XAttribute("Duration", Duration),
                                Attribute("File", FilePath));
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
                FilePath = (string)element.Attribute("File")
            };
        }

        /// <summary>
        /// The attribute, or none for a null value: a null reads back as null.
        /// </summary>
        private static XAttribute Attribute(string name, string value)
        {
            return value != null ? new XAttribute(name, value) : null;
        }
    }
}
