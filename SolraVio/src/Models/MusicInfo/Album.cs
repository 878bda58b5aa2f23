using System.Collections.ObjectModel;

namespace SolraVio.Models.MusicInfo
{
    /// <summary>
    /// An album of the music-info service. The storage holds one object per artist and name.
    /// </summary>
    public class Album : CoveredModel
    {
        private readonly Artist _artist;
        private int _year;
        private bool _isFull;
        private readonly ObservableCollection<Track> _tracks = new ObservableCollection<Track>();

        public Album(string name, Artist artist)
            : base(name)
        {
            _artist = artist;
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
