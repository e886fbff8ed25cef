// Stand-in for the host's BusinessSystemExternalControlsLibrary: turns a patient's stored picture bytes into a thumbnail and an image back into PNG bytes.
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BusinessSystemExternalControlsLibrary.Controls
{
    public static class ImageUtility
    {
        #region Fields

        private const int ThumbnailWidth = 200;

        #endregion

        #region Methods

        /// <summary>
        /// A thumbnail decoded from the image bytes.
        /// </summary>
        public static ImageSource GetThumbnail(byte[] data)
        {
            using (var stream = new MemoryStream(data))
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.DecodePixelWidth = ThumbnailWidth;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }

        /// <summary>
        /// The image encoded as PNG.
        /// </summary>
        public static byte[] BitmapToBytes(BitmapImage image)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                return stream.ToArray();
            }
        }

        #endregion
    }
}
