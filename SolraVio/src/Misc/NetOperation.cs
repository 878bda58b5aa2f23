using System.Drawing;
using System.IO;
using System.Net;

namespace SolraVio.Misc
{
    /// <summary>
    /// Network helpers.
    /// </summary>
    public static class NetOperation
    {
        /// <summary>
        /// Downloads the image at the URL; null when the URL is empty.
        /// </summary>
        public static Bitmap GetPreview(string url)
        {
            if (string.IsNullOrEmpty(url))
                return null;
            using (var client = new WebClient())
            using (var stream = new MemoryStream(client.DownloadData(url)))
            using (var image = Image.FromStream(stream))
                return new Bitmap(image);
        }
    }
}
