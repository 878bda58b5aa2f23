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
            artist.PropertyChanged += OnCoverUrlChanged;
            _loader.Load(artist);
        }

        private void OnAlbumAdded(object sender, Album album)
        {
            album.PropertyChanged += OnCoverUrlChanged;
            _loader.Load(album);
        }

        private void OnCoverUrlChanged(object sender, PropertyChangedEventArgs args)
        {
            var item = (CoveredModel)sender;
            if (args.PropertyName == "CoverUrl" && item.CoverUrl != null && item.Cover == null)
                _covers.Download(item.CoverUrl, cover => item.Cover = cover);
        }
    }
}
