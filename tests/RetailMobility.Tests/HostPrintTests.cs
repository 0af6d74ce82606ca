/*
 * Prints a shelf label for product P100 from the Label Printing screen to a printer faked as a
 * loopback TcpListener, then decodes the bytes it received in ZPL, ESC/POS or raster form back
 * into a grid of dark dots. Print does the shared part: it pairs the port, sets the language and
 * printer address, shows the product, captures the preview image path from the screen, presses
 * Print and turns the preview into dots with the app's own ImageProcessor. AssertSameImage then
 * requires the decoded print to match the preview dot for dot. Each test tweaks AppSettings such
 * as width, layout, compression or packet size before printing, and the last test covers failures:
 * no pairing, a refused port and a product code CODE128 cannot encode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using RetailMobility.Databases.Models;
using RetailMobility.Helpers;
using RetailMobility.Helpers.Printing;
using SkiaSharp;
using Valtatia.RetailMobility.LabelLayout;
using Xunit;

namespace RetailMobility.Tests
{
    /// <summary>
    /// Printing a shelf label from the Label Printing screen to a printer paired on a loopback port,
    /// decoding what arrived as each printer language's command reference has it.
    /// </summary>
    [Collection("Host")]
    public class HostPrintTests
    {
        /// <summary>
        /// The fake printer's address, written into the pairing file and set as the label printer.
        /// </summary>
        private const string PRINTER = "00:80:92:11:22:33";

        private static void PairPrinter(HostSession hsSession, int intPort)
        {
            // Replaces any earlier pairing with this single printer line.
            File.WriteAllText(Path.Combine(hsSession.DataFolder, "PairedDevices.txt"), PRINTER + ",Label printer," + intPort + "\n");
        }

        /// <summary>
        /// Pairs a printer listening on a loopback port, shows a product and presses Print; answers
        /// the bytes the printer received, and the preview's dark pixels.
        /// </summary>
        private static (byte[] abytReceived, bool[,] ablnPreview) Print(HostSession hsSession, PrinterLanguageEnum pleLanguage)
        {
            // Port 0 gives a free port, which the pairing line hands to the app.
            var tlPrinter = new TcpListener(IPAddress.Loopback, 0);
            tlPrinter.Start();
            PairPrinter(hsSession, ((IPEndPoint)tlPrinter.LocalEndpoint).Port);
            Task<byte[]> tskReceive = Task.Run(() =>
            {
                // CopyTo returns only when the app closes the connection, so the task's result is
                // the whole print job.
                using (TcpClient tcPrinter = tlPrinter.AcceptTcpClient())
                using (var msReceived = new MemoryStream())
                {
                    tcPrinter.GetStream().CopyTo(msReceived);
                    return msReceived.ToArray();
                }
            });

            // Print sets the language and printer address itself, so callers only set label width,
            // layout, compression or packet size beforehand.
            AppSettings.PrinterLanguage = pleLanguage;
            AppSettings.LabelPrinterMac = PRINTER;
            App.Database.InsertProduct(new DBProduct("P100", "Blue widget deluxe", 12.95M, "N", "S", null, null, "*")).Wait();
            hsSession.Tap("button: Label Printing");
            // Typing the code shows the product and an "image: " line holding the preview file
            // path; Substring(7) removes that prefix.
            string strImage = hsSession.Type("entry", "P100").Split('\n').Single(l => l.StartsWith("image: ")).Substring(7).Trim();
            string strScreen = hsSession.Tap("button: Print");
            // The screen text goes into the failure message so a missing print shows what the app
            // displayed instead.
            Assert.True(tskReceive.Wait(20000), "nothing printed:\n" + strScreen);
            tlPrinter.Stop();
            Assert.Contains("bluetooth: " + PRINTER + ": ", strScreen);

            using (SKBitmap bPreview = SKBitmap.Decode(strImage))
            {
                // Indexed [row, column] like the decoders below, so the two grids compare
                // directly.
                var ablnPreview = new bool[bPreview.Height, bPreview.Width];
                for (int intY = 0; intY < bPreview.Height; intY++)
                    for (int intX = 0; intX < bPreview.Width; intX++)
                    {
                        SKColor cPixel = bPreview.GetPixel(intX, intY);
                        // Uses the same dark-or-light rule the app applies, reading the four RGBA
                        // bytes from offset 0.
                        ablnPreview[intY, intX] = ImageProcessor.GetPixelFromRGBA(new[] { cPixel.Red, cPixel.Green, cPixel.Blue, cPixel.Alpha }, 0);
                    }
                return (tskReceive.Result, ablnPreview);
            }
        }

        private static void AssertSameImage(bool[,] ablnExpected, bool[,] ablnPrinted)
        {
            // Heights and then widths must match before any dots are compared.
            Assert.Equal(ablnExpected.GetLength(0), ablnPrinted.GetLength(0));
            Assert.Equal(ablnExpected.GetLength(1), ablnPrinted.GetLength(1));
            int intDark = 0, intDifferent = 0;
            for (int intY = 0; intY < ablnExpected.GetLength(0); intY++)
                for (int intX = 0; intX < ablnExpected.GetLength(1); intX++)
                {
                    intDark += ablnExpected[intY, intX] ? 1 : 0;
                    intDifferent += ablnExpected[intY, intX] != ablnPrinted[intY, intX] ? 1 : 0;
                }
            // More than 1,000 dark dots guards against two blank images matching trivially.
            Assert.True(intDark > 1000, "the preview is blank");
            // The print must match the preview exactly, with no dot allowed to differ.
            Assert.Equal(0, intDifferent);
        }

        [Fact]
        public void PrintsZplWithTheLabelAsAGraphicField()
        {
            using (var hsSession = new HostSession())
            {
                var (abytReceived, ablnPreview) = Print(hsSession, PrinterLanguageEnum.ZPL);
                string strZpl = Encoding.ASCII.GetString(abytReceived);

                // A fixed ZPL header with print width 400 and label length 240, then print rate,
                // darkness, tear-off and media tracking commands.
                Assert.StartsWith("^XA\r\n^PW400\r\n^LL240\r\n^PR4\r\n~SD15\r\n~TA000\r\n^MNY\r\n", strZpl);
                Assert.EndsWith("^FS\r\n^XZ\r\n", strZpl);
                // ^GFA carries the ASCII hex graphic field: groups 1 to 3 are the byte count, the
                // field count and the bytes per row, and group 4 is the hex data.
                Match mField = Regex.Match(strZpl, @"\^FO0,0\^GFA,(\d+),(\d+),(\d+),([0-9A-F]+)\^FS");
                Assert.True(mField.Success);
                int intRowBytes = int.Parse(mField.Groups[3].Value);
                string strHex = mField.Groups[4].Value;
                // Two hex characters per byte, so the declared byte count must be exactly half the
                // data length.
                Assert.Equal(int.Parse(mField.Groups[1].Value) * 2, strHex.Length);

                // Rows are the byte count divided by bytes per row; for example 12,000 bytes at 50
                // per row give 240 rows, 400 dots wide, since each row byte holds 8 dots.
                int intHeight = strHex.Length / 2 / intRowBytes;
                var ablnPrinted = new bool[intHeight, intRowBytes * 8];
                for (int intByte = 0; intByte < strHex.Length / 2; intByte++)
                {
                    // Each byte covers 8 dots of its row, the high bit (0x80) being the leftmost.
                    byte bytValue = Convert.ToByte(strHex.Substring(intByte * 2, 2), 16);
                    for (int intBit = 0; intBit < 8; intBit++)
                        ablnPrinted[intByte / intRowBytes, (intByte % intRowBytes) * 8 + intBit] = (bytValue & (0x80 >> intBit)) != 0;
                }
                AssertSameImage(ablnPreview, ablnPrinted);
            }
        }

        [Theory]
        [InlineData(400)]
        [InlineData(404)]
        public void PrintsEscPosWithTheLabelAsBitImageStripes(int intWidth)
        {
            using (var hsSession = new HostSession())
            {
                // 404 dots is not a whole number of bytes and is above 255, so its two-byte width
                // in the setup is 148 and 1.
                AppSettings.LabelWidthDots = intWidth;
                // Layout2 is set here and in the compressed raster test; the other tests keep the
                // default layout.
                AppSettings.LabelLayoutSelection = LayoutSelectionEnum.Layout2;
                var (abytReceived, ablnPreview) = Print(hsSession, PrinterLanguageEnum.EscP);

                // ESC @, density and speed, print start and cut positions, page mode and its area.
                byte[] abytSetup = { 0x1B, 0x40, 0x1D, 0x28, 0x4B, 2, 0, 0x31, 15, 0x1D, 0x28, 0x4B, 2, 0, 0x32, 4,
                                     0x1D, 0x28, 0x46, 4, 0, 1, 0, 0, 0, 0x1D, 0x28, 0x46, 4, 0, 2, 0, 0, 0,
                                     0x1B, 0x4C, 0x1B, 0x57, 0, 0, 0, 0, (byte)intWidth, (byte)(intWidth >> 8), 240, 0, 0x1B, 0x33, 24 };
                // Within that setup, the page-mode print area is x 0, y 0, then the width and 240
                // as little-endian pairs, and ESC 3 24 sets a 24-dot line spacing matching one
                // stripe.
                Assert.Equal(abytSetup, abytReceived.Take(abytSetup.Length).ToArray());
                // The job ends with the three bytes 0C, 1D, 0C after the last stripe.
                Assert.Equal(new byte[] { 0x0C, 0x1D, 0x0C }, abytReceived.Skip(abytReceived.Length - 3).ToArray());

                // 240 rows by the label width, filled stripe by stripe from the received image
                // data.
                var ablnPrinted = new bool[240, intWidth];
                int intPos = abytSetup.Length;
                int intStripes = 0;
                // Each stripe starts with GS $ and a two-byte vertical position, the stripe's top
                // row in the page.
                while (abytReceived[intPos] == 0x1D && abytReceived[intPos + 1] == 0x24)
                {
                    int intTop = abytReceived[intPos + 2] | abytReceived[intPos + 3] << 8;
                    // Then ESC $ 0 0 puts the stripe at the left edge, and ESC * 33 selects a
                    // 24-dot-high bit image.
                    Assert.Equal(new byte[] { 0x1B, 0x24, 0, 0, 0x1B, 0x2A, 33 }, abytReceived.Skip(intPos + 4).Take(7).ToArray());
                    // The column count follows as a little-endian pair.
                    int intColumns = abytReceived[intPos + 11] | abytReceived[intPos + 12] << 8;
                    intPos += 13;
                    // Each column is 3 bytes covering 24 dots top to bottom, high bit first; dots
                    // below row 240 are skipped, so a last stripe would not overrun the grid.
                    for (int intX = 0; intX < intColumns; intX++, intPos += 3)
                        for (int intDot = 0; intDot < 24 && intTop + intDot < 240; intDot++)
                            ablnPrinted[intTop + intDot, intX] = (abytReceived[intPos + intDot / 8] & (0x80 >> (intDot % 8))) != 0;
                    // Each stripe must be followed by a line feed.
                    Assert.Equal(0x0A, abytReceived[intPos++]);
                    intStripes++;
                }
                // 240 rows in 24-dot stripes make exactly 10 stripes.
                Assert.Equal(10, intStripes);
                // Every byte between the setup and the three-byte trailer must belong to a stripe.
                Assert.Equal(abytReceived.Length - 3, intPos);
                AssertSameImage(ablnPreview, ablnPrinted);
            }
        }

        /// <summary>
        /// Decodes Brother raster: the set-up, then g 00 n rows (PackBits when compressed) or Z for
        /// a blank row, then Control-Z. A row is whole bytes; its last bit is the label's leftmost dot.
        /// </summary>
        private static bool[,] DecodeRaster(byte[] abytReceived, int intWidth, bool blnCompressed, out int intBlankRows)
        {
            // The job opens with 200 zero bytes before any command.
            Assert.All(abytReceived.Take(200), b => Assert.Equal(0, b));
            // Rows are padded to whole bytes: 400 dots stay 400 bits (50 bytes), 404 become 408
            // bits (51 bytes).
            int intRowBits = (intWidth + 7) / 8 * 8;
            // The setup carries the label width in millimetres, rounded: 400 dots give 10160 / 203
            // ≈ 50.05, so 50, and 404 give ≈ 50.55, so 51; the final byte is 2 when rows are
            // PackBits-compressed and 0 when plain.
            byte[] abytSetup = { 0x1B, 0x40, 0x1B, 0x69, 0x61, 1, 0x1B, 0x69, 0x7A, 0x8E, 0x0B, (byte)Math.Round(intWidth * 25.4 / 203), 30, 240, 0, 0, 0, 0, 0, 0x1B, 0x69, 0x64, 0, 0, 0x4D, (byte)(blnCompressed ? 2 : 0) };
            Assert.Equal(abytSetup, abytReceived.Skip(200).Take(abytSetup.Length).ToArray());
            // The last byte must be the Control-Z that ends the job.
            Assert.Equal(0x1A, abytReceived[abytReceived.Length - 1]);

            var lstRows = new List<bool[]>();
            intBlankRows = 0;
            int intPos = 200 + abytSetup.Length;
            // Reads rows up to, but not including, that final byte.
            while (intPos < abytReceived.Length - 1)
            {
                byte[] abytRow;
                // A single 'Z' byte stands for an all-blank row and is counted.
                if (abytReceived[intPos] == 0x5A)
                {
                    abytRow = new byte[intRowBits / 8];
                    intBlankRows++;
                    intPos++;
                }
                else
                {
                    // Otherwise a row is 'g', 0, a one-byte length, then that many data bytes.
                    Assert.Equal(new byte[] { 0x67, 0 }, abytReceived.Skip(intPos).Take(2).ToArray());
                    int intLength = abytReceived[intPos + 2];
                    abytRow = abytReceived.Skip(intPos + 3).Take(intLength).ToArray();
                    // Compressed rows are unpacked first, so both forms must end up one full row
                    // long.
                    if (blnCompressed)
                        abytRow = RecordFormatTests.UnpackBits(abytRow);
                    intPos += 3 + intLength;
                }
                Assert.Equal(intRowBits / 8, abytRow.Length);
                // Dots run mirrored: dot x is bit (rowBits - 1 - x), so with 408 bits dot 0 is the
                // low bit (0x01) of byte 50 and dot 403 is mask 0x08 of byte 0, leaving the top 4
                // bits of byte 0 as padding.
                lstRows.Add(Enumerable.Range(0, intWidth).Select(x => (abytRow[(intRowBits - 1 - x) / 8] & (0x80 >> ((intRowBits - 1 - x) % 8))) != 0).ToArray());
            }

            var ablnPrinted = new bool[lstRows.Count, intWidth];
            for (int intY = 0; intY < lstRows.Count; intY++)
                for (int intX = 0; intX < intWidth; intX++)
                    ablnPrinted[intY, intX] = lstRows[intY][intX];
            return ablnPrinted;
        }

        [Fact]
        public void PrintsBrotherRasterPlainInPacketsOfTheMaximumSize()
        {
            using (var hsSession = new HostSession())
            {
                // With packet limiting on, no single write may exceed 20 bytes.
                AppSettings.LimitPacketSize = true;
                AppSettings.MaxPacketSize = 20;
                var (abytReceived, ablnPreview) = Print(hsSession, PrinterLanguageEnum.Raster);
                // The app reports its writes on screen, and the largest must be exactly the
                // 20-byte limit.
                Assert.Matches(@"bluetooth: [0-9:]+: \d+ bytes sent in \d+ writes, largest 20\b", hsSession.Screen);

                AssertSameImage(ablnPreview, DecodeRaster(abytReceived, 400, false, out int intBlankRows));
                // Plain rows are always sent as 'g' rows, so no 'Z' rows may appear.
                Assert.Equal(0, intBlankRows);
            }
        }

        [Theory]
        [InlineData(400)]
        [InlineData(404)]
        public void PrintsBrotherRasterCompressedWithBlankRowsAsZ(int intWidth)
        {
            using (var hsSession = new HostSession())
            {
                // Compression makes blank rows go out as the one-byte 'Z' form.
                AppSettings.UseCompressedBitmap = true;
                AppSettings.LabelWidthDots = intWidth;
                AppSettings.LabelLayoutSelection = LayoutSelectionEnum.Layout2;
                var (abytReceived, ablnPreview) = Print(hsSession, PrinterLanguageEnum.Raster);

                AssertSameImage(ablnPreview, DecodeRaster(abytReceived, intWidth, true, out int intBlankRows));
                // The label has blank rows, so at least one must arrive as 'Z'.
                Assert.True(intBlankRows > 0);
            }
        }

        [Fact]
        public void PrintingWithNoPrinterReachableAlertsAndKeepsTheScreen()
        {
            using (var hsSession = new HostSession())
            {
                // No pairing file has been written yet, so the printer's address is found nowhere.
                App.Database.InsertProduct(new DBProduct("P100", "Blue widget deluxe", 12.95M, "N", "S", null, null, "*")).Wait();
                AppSettings.LabelPrinterMac = PRINTER;
                hsSession.Tap("button: Label Printing");
                hsSession.Type("entry", "P100");
                // The address lookup fails before any connection and the alert quotes it.
                Assert.Contains("alert: Failed to print shelf ticket.: No Bluetooth device was found at address \"" + PRINTER + "\".", hsSession.Tap("button: Print"));

                // Paired, but nothing listens on its port.
                var tlClosed = new TcpListener(IPAddress.Loopback, 0);
                // Reserves a free port and stops listening, so the paired printer refuses
                // connections.
                tlClosed.Start();
                int intPort = ((IPEndPoint)tlClosed.LocalEndpoint).Port;
                tlClosed.Stop();
                PairPrinter(hsSession, intPort);
                Assert.Contains("alert: Failed to print shelf ticket.: Bluetooth connection to", hsSession.Tap("button: Print"));
                // The Print button is still the last thing on the screen, so the failure keeps the
                // Label Printing screen.
                Assert.Matches(@"\[\d+\] button: Print\r?\n", hsSession.Screen);
                // Scanning still works after the failure and shows the product's description.
                Assert.Contains("Desc:\nBlue widget deluxe", hsSession.Run("scan P100").Replace("\r", string.Empty));

                // A code that CODE128 cannot encode fails the label, not just its barcode, and
                // the printer opened for it is closed again.
                var tlPrinter = new TcpListener(IPAddress.Loopback, 0);
                tlPrinter.Start();
                PairPrinter(hsSession, ((IPEndPoint)tlPrinter.LocalEndpoint).Port);
                // This task finishes only when the app closes its printer connection, because
                // CopyTo returns at end of stream.
                Task tskClosed = Task.Run(() =>
                {
                    using (TcpClient tcPrinter = tlPrinter.AcceptTcpClient())
                        tcPrinter.GetStream().CopyTo(Stream.Null);
                });
                // The accented last character is outside CODE128 set B.
                App.Database.InsertProduct(new DBProduct("P10\u00E9", "Accented code", 1M, "N", "S", null, null, "*")).Wait();
                hsSession.Run("back");
                hsSession.Tap("button: Label Printing");
                string strScreen = hsSession.Type("entry", "P10\u00E9");
                Assert.Contains("alert: Error: CODE128 set B cannot encode the character", strScreen);
                // The preview cannot be drawn, so no image path is shown.
                Assert.Contains("image: (none)", strScreen);
                Assert.Contains("alert: Failed to print shelf ticket.: CODE128 set B cannot encode", hsSession.Tap("button: Print"));
                // The bounded wait shows the app closed the connection it opened even though
                // printing failed.
                Assert.True(tskClosed.Wait(10000), "the printer connection was left open");
                tlPrinter.Stop();
            }
        }
    }
}
