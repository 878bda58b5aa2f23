/*
 * Describes an artist by name and identifier on top of Common's URL and preview data; its text
 * form is just the name.
 */
namespace SolraVio.Interface
{
    public class Artist : Common
    {
        public string ArtistName { get; set; }

        public string Mbid { get; set; }

        public Artist()
        { }

        public Artist(string name)
        {
            ArtistName = name;
        }

        public override string ToString()
        {
            return ArtistName;
        }
    }
}
