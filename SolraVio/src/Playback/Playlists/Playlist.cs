using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using SolraVio.Models.MusicInfo;

namespace SolraVio.Playback.Playlists
{
    /// <summary>
    /// A named list of tracks. A track added to Tracks gets this playlist as its Playlist; a track
    /// removed loses it.
    /// </summary>
    public class Playlist : INotifyPropertyChanged
    {
        private readonly ObservableCollection<PlaylistTrack> _tracks = new ObservableCollection<PlaylistTrack>();
        private string _name;
        private Guid _guid = Guid.NewGuid();
        private Storage _musicInfoStorage;

        public Playlist()
        {
            _tracks.CollectionChanged += OnTracksChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// A new GUID for a new playlist; the storage sets the stored one back.
        /// </summary>
        public Guid Guid
        {
            get { return _guid; }
            set
            {
                if (_guid != value)
                {
                    _guid = value;
                    OnPropertyChanged("Guid");
                }
            }
        }

        /// <summary>
        /// The music-info store the playlist's tracks come from.
        /// </summary>
        public Storage MusicInfoStorage
        {
            get { return _musicInfoStorage; }
            set
            {
                if (_musicInfoStorage != value)
                {
                    _musicInfoStorage = value;
                    OnPropertyChanged("MusicInfoStorage");
                }
            }
        }

        public ObservableCollection<PlaylistTrack> Tracks
        {
            get { return _tracks; }
        }

        private void OnTracksChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // A moved track keeps its playlist; a removed one that is still in the list (a
            // duplicate) keeps it too.
            if (args.Action == NotifyCollectionChangedAction.Move)
                return;

            if (args.OldItems != null)
            {
                foreach (PlaylistTrack track in args.OldItems)
                {
                    if (track.Playlist == this && !_tracks.Contains(track))
                        track.Playlist = null;
                }
            }
            if (args.NewItems != null)
            {
                foreach (PlaylistTrack track in args.NewItems)
                    track.Playlist = this;
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
