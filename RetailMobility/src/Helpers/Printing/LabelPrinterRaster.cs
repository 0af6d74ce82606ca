using System;
using System.Threading.Tasks;
using SkiaSharp;

namespace RetailMobility.Helpers.Printing
{
    /// <summary>
    /// Prints labels in Brother's raster command set: invalidate, initialise, raster mode, the
    /// print information for the label, then one raster line per pixel row (g 00 n, the row's
    /// pixels from the right as the print head takes them), TIFF (PackBits) compressed with blank
    /// rows as Z when UseCompressedBitmap, then print with feeding (Control-Z).
    /// </summary>
    class LabelPrinterRaster : LabelPrinterBase
    {
        private const byte ESC = 0x1B;

        /// <summary>
        /// Invalidate (200 NULs), initialise (ESC @), raster mode (ESC i a 1), print information
        /// (ESC i z: die-cut label of the settings' width and length in mm, its raster line count),
        /// feed margin from the tear-off distance (ESC i d) and the compression mode (M).
        /// </summary>
        public override async Task BeginLabelAsync()
        {
            int intWidthMm = (int)Math.Round(AppSettings.LabelWidthDots * 25.4 / AppSettings.LabelPrinterDpiX);
            int intLengthMm = (int)Math.Round(AppSettings.LabelHeightDots * 25.4 / AppSettings.LabelPrinterDpiY);
            int intLines = AppSettings.LabelHeightDots;
            int intMargin = AppSettings.LabelTearOffDistance;

            await WriteAsync(
                new byte[200],
                new byte[] { ESC, (byte)'@' },
                new byte[] { ESC, (byte)'i', (byte)'a', 1 },
                new byte[] { ESC, (byte)'i', (byte)'z', 0x8E, 0x0B, (byte)intWidthMm, (byte)intLengthMm,
                             (byte)intLines, (byte)(intLines >> 8), (byte)(intLines >> 16), (byte)(intLines >> 24), 0, 0 },
                new byte[] { ESC, (byte)'i', (byte)'d', (byte)(intMargin & 0xFF), (byte)(intMargin >> 8) },
                new byte[] { (byte)'M', (byte)(AppSettings.UseCompressedBitmap ? 2 : 0) });
        }

        /// <summary>
        /// Sends every pixel row of the bitmap as a raster line; the raster runs from the top of the
        /// label, so the offset is not used.
        /// </summary>
        public override async Task DrawBitmapAsync(SKBitmap bBitmap, int intX, int intY)
        {
            ImageProcessor ipImage = new ImageProcessor(bBitmap);
            bool blnCompress = AppSettings.UseCompressedBitmap;

            for (int intRow = 0; intRow < ipImage.Height; intRow++)
            {
                if (blnCompress && !ipImage.LineHasBlackPixels(intRow))
                {
                    await WriteAsync(new byte[] { (byte)'Z' });
                    continue;
                }

                byte[] abytLine = blnCompress ? ipImage.TakeTIFF(intRow) : ipImage.TakeStripe1(intRow);
                await WriteAsync(new byte[] { (byte)'g', 0, (byte)abytLine.Length }, abytLine);
            }
        }

        /// <summary>
        /// Print command with feeding.
        /// </summary>
        public override async Task EndLabelAsync()
        {
            await WriteAsync(new byte[] { 0x1A });
        }
    }
}
