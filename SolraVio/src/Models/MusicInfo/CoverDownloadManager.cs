using System;
using System.Drawing;
using SolraVio.Misc;

namespace SolraVio.Models.MusicInfo
{
    /// <summary>
    /// Downloads covers one after another on a background thread.
    /// </summary>
    public class CoverDownloadManager
    {
        private readonly WorkQueue _queue = new WorkQueue();

        /// <summary>
        /// Queues the download of the image at the URL; the setter is called with it on the
        /// download thread. A failed download calls nothing.
        /// </summary>
        public void Download(string url, Action<Bitmap> setCover)
        {
            _queue.Add(() => setCover(NetOperation.GetPreview(url)), false);
        }
    }
}
