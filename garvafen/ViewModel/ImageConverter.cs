/*
 * Turns a GDI+ image (a captured screen or window) into a WPF ImageSource. The image is encoded
 * to PNG in memory and decoded into a frozen BitmapImage, so the result can be used from any
 * thread.
 */
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace garvafen.ViewModel
{
    public static class ImageConverter
    {
        public static ImageSource Convert(System.Drawing.Image image)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                stream.Position = 0;

                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = stream;
                bitmap.EndInit();
                bitmap.Freeze();
                return bitmap;
            }
        }
    }
}
