using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Resources;
using System.Windows.Media.Imaging;
using SolraVio.UI.Properties;
using Image = System.Drawing.Image;

namespace SolraVio.UI.Converters
{
    /// <summary>
    /// This converter has a single shared instance reached through Instance, because the
    /// constructor is private.
    /// </summary>
    class URI2ImageConverter : System.Windows.Data.IValueConverter
    {

        private URI2ImageConverter() { }

        public static URI2ImageConverter Instance
        {
            get { return instance; }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value, or one whose text is empty, returns null without touching the
            // resources.
            if (value != null && !String.IsNullOrEmpty(value.ToString()))
            {                
                // The value's text is used as a resource name in SolraVio.UI.Properties.Resources.
                // A resource that exists but is not a Bitmap makes the cast throw
                // InvalidCastException.
                var rm = new ResourceManager("SolraVio.UI.Properties.Resources", typeof(Resources).Assembly);
                var objImage = (Bitmap)rm.GetObject(value.ToString());
                var objImageMemoryStream = new MemoryStream();
                if (objImage != null)
                {
                    // Save the Image into the stream as a png.
                    objImage.Save(objImageMemoryStream, ImageFormat.Png);
                    objImage.Dispose();
                }
                else
                {
                    // A name that no resource has leaves nothing to decode.
                    return null;
                }

                // Saving leaves the stream at its end. Rewinding it lets BitmapImage read the PNG
                // from the start.
                objImageMemoryStream.Position = 0;

                var objBitmapImage = new BitmapImage();
                objBitmapImage.BeginInit();
                objBitmapImage.StreamSource = objImageMemoryStream;
                objBitmapImage.EndInit();
                return objBitmapImage;
            }
            return null;
        }

        /// <summary>
        /// The converter works one way only. Target-to-source updates always receive null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
        private static readonly URI2ImageConverter instance = new URI2ImageConverter();
    }
}
