// Stand-in for SkiaSharp.Views.Forms' SKBitmapImageSource (not served here): an image source that
// serves its SkiaSharp bitmap's pixels, encoded as PNG.
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    /// <summary>
    /// Image source over an SKBitmap.
    /// </summary>
    public class SKBitmapImageSource : StreamImageSource
    {
        private SKBitmap m_bBitmap;

        public SKBitmap Bitmap
        {
            get { return m_bBitmap; }
            set
            {
                m_bBitmap = value;
                Stream = ctToken => Task.FromResult(EncodePng());
            }
        }

        /// <summary>
        /// The bitmap as a PNG stream, or null without a bitmap.
        /// </summary>
        private Stream EncodePng()
        {
            if (m_bBitmap == null)
                return null;

            using (SKImage iImage = SKImage.FromBitmap(m_bBitmap))
            using (SKData dData = iImage.Encode(SKEncodedImageFormat.Png, 100))
            {
                return new MemoryStream(dData.ToArray());
            }
        }
    }
}
