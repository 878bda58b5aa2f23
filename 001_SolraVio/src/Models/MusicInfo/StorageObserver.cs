using System.ComponentModel;

namespace SolraVio.Models.MusicInfo
{
    /// <summary>
    /// Watches the storage for new artists and albums and asks for what they lack: the loader for
    /// their details, the cover manager for their covers once a cover URL is known.
    /// </summary>
    public class StorageObserver
    {
        private readonly AdditionalInfoLoader _loader;
        private readonly CoverDownloadManager _covers;

        public StorageObserver(Storage storage, AdditionalInfoLoader loader, CoverDownloadManager covers)
        {
            _loader = loader;
            _covers = covers;
            storage.ArtistAdded += OnArtistAdded;
            storage.AlbumAdded += OnAlbumAdded;
        }

        private void OnArtistAdded(object sender, Artist artist)
        {
            artist.PropertyChanged += OnArtistPropertyChanged;
            _loader.Load(artist);
        }

        private void OnAlbumAdded(object sender, Album album)
        {
            album.PropertyChanged += OnAlbumPropertyChanged;
            _loader.Load(album);
        }

        private void OnArtistPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            var artist = (Artist)sender;
            if (args.PropertyName == "CoverUrl" && artist.CoverUrl != null && artist.Cover == null)
                _covers.Download(artist.CoverUrl, cover => artist.Cover = cover);
        }

        private void OnAlbumPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            var album = (Album)sender;
            if (args.PropertyName == "CoverUrl" && album.CoverUrl != null && album.Cover == null)
                _covers.Download(album.CoverUrl, cover => album.Cover = cover);
        }
    }
}
