using System.Collections.ObjectModel;
using System.Drawing;

namespace SolraVio.Models.MusicInfo
{
    /// <summary>
    /// An album of the music-info service. The storage holds one object per artist and name.
    /// </summary>
    public class Album : NotifyingModel
    {
        private readonly string _name;
        private readonly Artist _artist;
        private int _year;
        private Bitmap _cover;
        private string _coverUrl;
        private bool _isFull;
        private readonly ObservableCollection<Track> _tracks = new ObservableCollection<Track>();

        public Album(string name, Artist artist)
        {
            _name = name;
            _artist = artist;
        }

        public string Name
        {
            get { return _name; }
        }

        public Artist Artist
        {
            get { return _artist; }
        }

        /// <summary>
        /// Release year; 0 while unknown.
        /// </summary>
        public int Year
        {
            get { return _year; }
            set
            {
                if (_year != value)
                {
                    _year = value;
                    OnPropertyChanged("Year");
                }
            }
        }

        /// <summary>
        /// The album cover; null until the cover manager has downloaded it.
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
        /// Where the cover is to be downloaded from; null when the service gave none.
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
        /// True once the whole track list has been loaded into Tracks.
        /// </summary>
        public bool IsFull
        {
            get { return _isFull; }
            set
            {
                if (_isFull != value)
                {
                    _isFull = value;
                    OnPropertyChanged("IsFull");
                }
            }
        }

        /// <summary>
        /// The album's tracks in order; items are only ever added.
        /// </summary>
        public ObservableCollection<Track> Tracks
        {
            get { return _tracks; }
        }
    }
}
