using System.Threading.Tasks;
using SkiaSharp;

namespace RetailMobility.Helpers.Printing
{
    /// <summary>
    /// Prints labels in ZPL: the label set up from the settings, the bitmap as an ASCII hex
    /// graphic field (^GFA, 1 = black, leftmost pixel in the high bit), then print.
    /// </summary>
    class LabelPrinterZpl : LabelPrinterBase
    {
        /// <summary>
        /// Starts a label: width and length in dots, speed, darkness, tear-off and media sensing
        /// (black mark with its offset when one is set, else gaps).
        /// </summary>
        public override async Task BeginLabelAsync()
        {
            await WriteLineAsync("^XA");
            await WriteLineAsync("^PW" + AppSettings.LabelWidthDots);
            await WriteLineAsync("^LL" + AppSettings.LabelHeightDots);
            await WriteLineAsync("^PR" + AppSettings.LabelPrinterSpeed);
            await WriteLineAsync("~SD" + AppSettings.LabelPrinterTone.ToString("00"));
            await WriteLineAsync("~TA" + AppSettings.LabelTearOffDistance.ToString("000"));
            await WriteLineAsync(AppSettings.LabelBlackMarkOffset != 0 ? "^MNM," + AppSettings.LabelBlackMarkOffset : "^MNY");
            await WriteLineAsync("^LH0,0");
        }

        public override async Task DrawBitmapAsync(SKBitmap bBitmap, int intX, int intY)
        {
            int intRowBytes = (bBitmap.Width + 7) / 8;
            byte[] abytPixels = bBitmap.Bytes;

            using (BitBuffer bbBits = new BitBuffer())
            {
                for (int intRow = 0; intRow < bBitmap.Height; intRow++)
                {
                    for (int intColumn = 0; intColumn < bBitmap.Width; intColumn++)
                        bbBits.PushBit(ImageProcessor.GetPixelFromRGBA(abytPixels, intRow * bBitmap.RowBytes + intColumn * 4));
                    bbBits.Align();
                }

                int intTotal = intRowBytes * bBitmap.Height;
                await WriteLineAsync("^FO" + intX + "," + intY + "^GFA," + intTotal + "," + intTotal + "," + intRowBytes + "," + bbBits.GetHexString() + "^FS");
            }
        }

        /// <summary>
        /// Ends the label, which prints it and feeds to the next.
        /// </summary>
        public override async Task EndLabelAsync()
        {
            await WriteLineAsync("^XZ");
        }
    }
}
