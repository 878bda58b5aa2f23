using System.Collections.ObjectModel;

namespace SolraVio.Models.MusicInfo
{
    /// <summary>
    /// An artist of the music-info service. The storage holds one object per name.
    /// </summary>
    public class Artist : CoveredModel
    {
        private readonly ObservableCollection<Album> _albums = new ObservableCollection<Album>();
        private readonly ObservableCollection<Track> _unrelatedTracks = new ObservableCollection<Track>();

        public Artist(string name)
            : base(name)
        {
        }

        /// <summary>
        /// The artist's albums found so far.
        /// </summary>
        public ObservableCollection<Album> Albums
        {
            get { return _albums; }
        }

        /// <summary>
        /// Tracks of the artist found without an album.
        /// </summary>
        public ObservableCollection<Track> UnrelatedTracks
        {
            get { return _unrelatedTracks; }
        }
    }
}
