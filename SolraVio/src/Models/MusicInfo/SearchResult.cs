using System.Collections.ObjectModel;

namespace SolraVio.Models.MusicInfo
{
    /// <summary>
    /// What one search has found so far. The searcher fills it from a worker thread: the totals
    /// of a page first, then its items one by one.
    /// </summary>
    public class SearchResult : NotifyingModel
    {
        private readonly ObservableCollection<Track> _tracks = new ObservableCollection<Track>();
        private readonly ObservableCollection<Album> _albums = new ObservableCollection<Album>();
        private readonly ObservableCollection<Artist> _artists = new ObservableCollection<Artist>();
        private int _totalTrackEntriesFound;
        private int _totalAlbumEntriesFound;
        private int _totalArtistEntriesFound;

        public ObservableCollection<Track> Tracks
        {
            get { return _tracks; }
        }

        public ObservableCollection<Album> Albums
        {
            get { return _albums; }
        }

        public ObservableCollection<Artist> Artists
        {
            get { return _artists; }
        }

        /// <summary>
        /// How many tracks the service has for the search, loaded or not.
        /// </summary>
        public int TotalTrackEntriesFound
        {
            get { return _totalTrackEntriesFound; }
            set
            {
                if (_totalTrackEntriesFound != value)
                {
                    _totalTrackEntriesFound = value;
                    OnPropertyChanged("TotalTrackEntriesFound");
                }
            }
        }

        public int TotalAlbumEntriesFound
        {
            get { return _totalAlbumEntriesFound; }
            set
            {
                if (_totalAlbumEntriesFound != value)
                {
                    _totalAlbumEntriesFound = value;
                    OnPropertyChanged("TotalAlbumEntriesFound");
                }
            }
        }

        public int TotalArtistEntriesFound
        {
            get { return _totalArtistEntriesFound; }
            set
            {
                if (_totalArtistEntriesFound != value)
                {
                    _totalArtistEntriesFound = value;
                    OnPropertyChanged("TotalArtistEntriesFound");
                }
            }
        }
    }
}
