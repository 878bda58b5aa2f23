using System.Collections.ObjectModel;
using System.Drawing;

namespace SolraVio.Models.MusicInfo
{
    /// <summary>
    /// An artist of the music-info service. The storage holds one object per name.
    /// </summary>
    public class Artist : NotifyingModel
    {
        private readonly string _name;
        private Bitmap _cover;
        private string _coverUrl;
        private readonly ObservableCollection<Album> _albums = new ObservableCollection<Album>();
        private readonly ObservableCollection<Track> _unrelatedTracks = new ObservableCollection<Track>();

        public Artist(string name)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// The artist's picture; null until the cover manager has downloaded it.
        /// </summary>
        public Bitmap Cover
        {
            get { return _cover; }
            set
            {
                if (_cover != value)
                {
                    _cover = value;
                    OnPropertyChanged("Cover");
                }
            }
        }

        /// <summary>
        /// Where the picture is to be downloaded from; null when the service gave none.
        /// </summary>
        public string CoverUrl
        {
            get { return _coverUrl; }
            set
            {
                if (_coverUrl != value)
                {
                    _coverUrl = value;
                    OnPropertyChanged("CoverUrl");
                }
            }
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
