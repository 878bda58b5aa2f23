/*
 * Holds an album's name, artist, identifier and release date on top of Common's shared URL and
 * preview data.
 */
using System;

namespace SolraVio.Interface
{
    public class Album : Common
    {
        public string AlbumName { get; set; }

        public Artist RelatedArtist { get; set; }

        public string Mbid { get; set; }

        public DateTime ReleaseDate { get; set; }

        public override string ToString()
        {
            return RelatedArtist.ArtistName + " " + AlbumName;
        }
    }
}
