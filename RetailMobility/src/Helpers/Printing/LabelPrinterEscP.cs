using System.Threading.Tasks;
using SkiaSharp;

namespace RetailMobility.Helpers.Printing
{
    /// <summary>
    /// Prints labels in Epson's ESC/POS: a page-mode print area the size of the label, the bitmap
    /// as 24-dot bit image stripes (ESC * 33), then print the page and feed to the next label.
    /// </summary>
    class LabelPrinterEscP : LabelPrinterBase
    {
        private const byte ESC = 0x1B;
        private const byte GS = 0x1D;
        private const byte LF = 0x0A;
        private const byte FF = 0x0C;

        /// <summary>
        /// Initialises the printer, sets density and speed (GS ( K), the print start and cut
        /// positions from the black mark offset and tear-off (GS ( F), selects page mode with the
        /// label's area (ESC L, ESC W) and 24-dot line spacing (ESC 3).
        /// </summary>
        public override async Task BeginLabelAsync()
        {
            int intWidth = AppSettings.LabelWidthDots;
            int intHeight = AppSettings.LabelHeightDots;
            int intBlackMark = AppSettings.LabelBlackMarkOffset;
            int intTearOff = AppSettings.LabelTearOffDistance;

            await WriteAsync(
                new byte[] { ESC, (byte)'@' },
                new byte[] { GS, (byte)'(', (byte)'K', 2, 0, 0x31, (byte)AppSettings.LabelPrinterTone },
                new byte[] { GS, (byte)'(', (byte)'K', 2, 0, 0x32, (byte)AppSettings.LabelPrinterSpeed },
                new byte[] { GS, (byte)'(', (byte)'F', 4, 0, 1, (byte)(intBlackMark < 0 ? 1 : 0), (byte)(System.Math.Abs(intBlackMark) & 0xFF), (byte)(System.Math.Abs(intBlackMark) >> 8) },
                new byte[] { GS, (byte)'(', (byte)'F', 4, 0, 2, (byte)(intTearOff < 0 ? 1 : 0), (byte)(System.Math.Abs(intTearOff) & 0xFF), (byte)(System.Math.Abs(intTearOff) >> 8) },
                new byte[] { ESC, (byte)'L' },
                new byte[] { ESC, (byte)'W', 0, 0, 0, 0, (byte)(intWidth & 0xFF), (byte)(intWidth >> 8), (byte)(intHeight & 0xFF), (byte)(intHeight >> 8) },
                new byte[] { ESC, (byte)'3', 24 });
        }

        /// <summary>
        /// Sends the bitmap a 24-dot stripe at a time, each column three bytes, top dot in the high
        /// bit; the offset is the position in the page-mode area (ESC $ across, GS $ down).
        /// </summary>
        public override async Task DrawBitmapAsync(SKBitmap bBitmap, int intX, int intY)
        {
            ImageProcessor ipImage = new ImageProcessor(bBitmap);

            for (int intStripe = 0; intStripe < ipImage.Height; intStripe += 24)
            {
                int intTop = intY + intStripe;
                await WriteAsync(
                    new byte[] { GS, (byte)'$', (byte)(intTop & 0xFF), (byte)(intTop >> 8) },
                    new byte[] { ESC, (byte)'$', (byte)(intX & 0xFF), (byte)(intX >> 8) },
                    new byte[] { ESC, (byte)'*', 33, (byte)(ipImage.Width & 0xFF), (byte)(ipImage.Width >> 8) },
                    ipImage.TakeStripe24(intStripe),
                    new byte[] { LF });
            }
        }

        /// <summary>
        /// Prints the page (FF) and feeds the label to the next print start position (GS FF).
        /// </summary>
        public override async Task EndLabelAsync()
        {
            await WriteAsync(new byte[] { FF }, new byte[] { GS, FF });
        }
    }
}
