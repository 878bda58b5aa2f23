/*
 * Base class for Album, Artist and Track. It holds page and preview URLs, an identifier and a
 * downloaded preview image. DownloadPreviewAsync fetches the image from PreviewUrl on a
 * thread-pool thread, then raises PreviewDownloadEvent on that same worker thread, not the
 * caller's.
 */
using System.Drawing;
using System.Threading;
using SolraVio.Misc;

namespace SolraVio.Interface
{
    public class Common
    {
        public string Url { get; set; }

        public Bitmap Preview { get; set; }

        public string PreviewUrl { get; set; }

        public string Id { get; set; }

        public delegate void PreviewDownloadHandler();

        public event PreviewDownloadHandler PreviewDownloadEvent;

        /// <summary>
        /// Returns at once, so attach handlers to PreviewDownloadEvent before calling, or a fast
        /// download may finish first.
        /// </summary>
        public void DownloadPreviewAsync()
        {
            ThreadPool.QueueUserWorkItem(o =>
                                             {
                                                 // Preview is assigned before the event fires, so
                                                 // handlers can read it.
                                                 Preview = NetOperation.GetPreview(PreviewUrl);
                                                 OnPreviewDownload();
                                             });
        }

        private void OnPreviewDownload()
        {
            // Nothing is raised when no handler is attached.
            if (PreviewDownloadEvent != null)
                PreviewDownloadEvent();
        }
    }
}
