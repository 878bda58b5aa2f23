using System;
using System.Drawing;
using System.Threading;
using NLog;
using SolraVio.Misc;
using SolraVio.Models.MusicInfo;
using SolraVio.Tools;

namespace SolraVio.Models
{
    /// <summary>
    /// Finds album covers: first in its cover storage, else from the music-info service, keeping
    /// what it downloads in the storage. Little covers are scaled down before they are kept.
    /// </summary>
    public class CoverProvider
    {
        /// <summary>
        /// The size of the covers a provider hands out.
        /// </summary>
        public enum CoverSize
        {
            Big,
            Little
        }

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        private static readonly Size LittleCoverSize = new Size(64, 64);

        private readonly CoverStorage _storage;
        private readonly CoverSize _size;
        private readonly bool _onlyLatestRequest;
        private readonly MusicInfoClient _client = new MusicInfoClient();
        private int _lastRequest;

        /// <summary>
        /// With onlyLatestRequest set, GetCoverAsync reports only the answer to the latest request,
        /// so a slow answer for an earlier track cannot replace the cover of the current one.
        /// </summary>
        public CoverProvider(CoverStorage storage, CoverSize size, bool onlyLatestRequest)
        {
            _storage = storage;
            _size = size;
            _onlyLatestRequest = onlyLatestRequest;
        }

        /// <summary>
        /// Raised, on a pool thread, with the cover GetCoverAsync found; the cover is null when
        /// there is none.
        /// </summary>
        public event EventHandler<Bitmap> Completed;

        /// <summary>
        /// Looks the cover up on a pool thread and raises Completed with it.
        /// </summary>
        public void GetCoverAsync(string albumName, string artistName)
        {
            int request = Interlocked.Increment(ref _lastRequest);
            ThreadPool.QueueUserWorkItem(state =>
            {
                Bitmap cover = GetCover(albumName, artistName);
                var handler = Completed;
                if (handler != null && (!_onlyLatestRequest || request == _lastRequest))
                {
                    handler(this, cover);
                }
            });
        }

        /// <summary>
        /// The cover of the album, from the storage or else from the service; null when neither
        /// has one or the service cannot be reached. Blocks while downloading.
        /// </summary>
        public Bitmap GetCover(string albumName, string artistName)
        {
            if (string.IsNullOrEmpty(albumName))
            {
                return null;
            }

            Bitmap cover = _storage.GetCover(albumName, artistName);
            if (cover != null)
            {
                return cover;
            }

            try
            {
                cover = NetOperation.GetPreview(_client.GetAlbumCoverUrl(albumName, artistName));
                if (cover == null)
                {
                    return null;
                }

                if (_size == CoverSize.Little)
                {
                    Bitmap little = ImageTools.FitImage(cover, LittleCoverSize);
                    cover.Dispose();
                    cover = little;
                }
                _storage.AddCover(albumName, artistName, cover);
            }
            catch (Exception e)
            {
                Log.Warn("Cover of {0} by {1} not found: {2}", albumName, artistName, e.Message);
                return null;
            }
            return cover;
        }
    }
}
