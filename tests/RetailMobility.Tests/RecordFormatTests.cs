/*
 * Checks the byte formats that sync and printing use. Product records read optional fields as
 * their mask byte selects, and stock records must read back exactly what export wrote. Device
 * settings must round-trip through XML, and the image processor must encode raster rows, 24-dot
 * stripes and PackBits rows. The helper methods build the inputs: a product stream, a small
 * bitmap, and a PackBits decoder that checks TakeTIFF against TakeStripe1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ExtensionMethods;
using RetailMobility.Databases.Models;
using RetailMobility.Helpers;
using RetailMobility.Helpers.Printing;
using SkiaSharp;
using Valtatia.RetailMobility.LabelLayout;
using Xunit;

namespace RetailMobility.Tests
{
    /// <summary>
    /// The record, settings and image encodings that sync and printing rest on.
    /// </summary>
    public class RecordFormatTests
    {
        /// <summary>
        /// Writes the fixed fields, the mask, whatever the callback writes, and then a sentinel
        /// string, then rewinds the stream. A reader that takes too many or too few optional bytes
        /// will then fail to read the sentinel.
        /// </summary>
        private static MemoryStream ProductRecord(byte bytMask, Action<Stream> actOptional)
        {
            var msRecord = new MemoryStream();
            msRecord.WriteString("P100");
            msRecord.WriteString("Blue widget");
            msRecord.WriteDecimal(12.95M);
            msRecord.WriteByte(bytMask);
            actOptional(msRecord);
            msRecord.WriteString("next record");
            msRecord.Position = 0;
            return msRecord;
        }

        /// <summary>
        /// Between them, the two masks fix the bit order: 0x05 sets bits 0 and 2, which are
        /// condition and current price, and 0x1A sets bits 1, 3 and 4, which are price flag,
        /// promotion end and info flags. The optional values are written in that bit order.
        /// </summary>
        [Fact]
        public void ProductReadsOnlyTheOptionalFieldsItsMaskNames()
        {
            // 0x05: condition (a char) and current price; price flag and promotion end are absent.
            using (MemoryStream msRecord = ProductRecord(0x05, s => { s.WriteByte((byte)'N'); s.WriteDecimal(9.5M); }))
            {
                var pProduct = new DBProduct();
                pProduct.FromStream(msRecord);
                Assert.Equal("P100", pProduct.ProductCode);
                Assert.Equal("Blue widget", pProduct.Description);
                Assert.Equal(12.95M, pProduct.StandardPrice);
                Assert.Equal("N", pProduct.Condition);
                // An absent text field reads as an empty string, while an absent price or date
                // reads as null.
                Assert.Equal(string.Empty, pProduct.PriceFlag);
                Assert.Equal(9.5M, pProduct.CurrentPrice);
                Assert.Null(pProduct.PromoEndDate);
                Assert.Equal(string.Empty, pProduct.InfoFlags);
                Assert.Equal("next record", msRecord.ReadString());
            }

            // 0x1A: price flag, promotion end and info flags.
            var dtEnd = new DateTime(2026, 12, 24);
            // The callback writes only the three fields that 0x1A names, in ascending bit order.
            using (MemoryStream msRecord = ProductRecord(0x1A, s => { s.WriteByte((byte)'S'); s.WriteDateTime(dtEnd); s.WriteString("*#"); }))
            {
                var pProduct = new DBProduct();
                pProduct.FromStream(msRecord);
                Assert.Equal(string.Empty, pProduct.Condition);
                Assert.Equal("S", pProduct.PriceFlag);
                Assert.Null(pProduct.CurrentPrice);
                Assert.Equal(dtEnd, pProduct.PromoEndDate);
                Assert.Equal("*#", pProduct.InfoFlags);
                Assert.Equal("next record", msRecord.ReadString());
            }
        }

        [Fact]
        public void StockRecordsRoundTripThroughExportAndImport()
        {
            // The non-ASCII character checks that string encoding survives the round trip.
            var siItem = new DBStockItems(7, "C7", "Seven ünits", 3.25M, true);
            var scCode = new DBStockCodes(70, 7, "9300000000007");
            // Uploaded is set to true so that the import can show it is not carried over.
            var slLevel = new DBStockLevels(Guid.NewGuid(), "ann", 7, 12, -3, new DateTime(2026, 12, 18, 10, 30, 0)) { Uploaded = true };

            using (var msData = new MemoryStream())
            {
                siItem.Export(msData);
                scCode.Export(msData);
                slLevel.Export(msData);
                // The three records sit back to back in one stream, so each Import must stop
                // exactly where the next record begins.
                msData.Position = 0;

                var siRead = new DBStockItems();
                siRead.Import(msData);
                var scRead = new DBStockCodes();
                scRead.Import(msData);
                var slRead = new DBStockLevels();
                slRead.Import(msData);

                // The stream ends exactly at the end, so no reader left unread bytes.
                Assert.Equal(msData.Length, msData.Position);
                Assert.Equal((7, "C7", "Seven ünits", 3.25M, true), (siRead.ItemID, siRead.Code, siRead.Description, siRead.Price, siRead.IsPromotion));
                Assert.Equal((70, 7, "9300000000007"), (scRead.CodeID, scRead.ItemID, scRead.Code));
                Assert.Equal((slLevel.LevelID, "ann", 7, 12, -3, slLevel.Timestamp), (slRead.LevelID, slRead.User, slRead.ItemID, slRead.Location, slRead.Count, slRead.Timestamp));
                // Uploaded is local state and not part of the record.
                Assert.False(slRead.Uploaded);
            }
        }

        [Fact]
        public void DeviceSettingsSurviveSerializeAndDeserialize()
        {
            // The values are chosen so that none equals a type default, which includes a negative
            // offset, a fractional font size and a non-default enum.
            var dsSettings = new DeviceSettings
            {
                DeviceName = "Aisle 3",
                LabelPrinterDpiX = 203,
                LabelPrinterDpiY = 300,
                LabelWidthDots = 400,
                LabelHeightDots = 240,
                LabelTearOffDistance = 12,
                LabelBlackMarkOffset = -4,
                LabelPrinterLanguage = PrinterLanguageEnum.Raster,
                LabelPrinterMac = "00:11:22:33:44:55",
                LabelPriceFontSize = 24.5f,
                LabelPriceDollarDigits = 3,
                LabelDescriptionFontSize = 10,
                LabelCodeFontSize = 8,
                LabelPrinterTone = 20,
                LabelPrinterSpeed = 3,
                LabelDescriptionWidth = 200,
                LabelBarcodeSize = 60,
                LabelBarcodeMargin = 10,
                LabelLayoutSelection = LayoutSelectionEnum.Layout2,
            };

            string strXml = dsSettings.Serialize();
            // The XML root element is Settings.
            Assert.StartsWith("<Settings>", strXml);

            DeviceSettings dsRead = DeviceSettings.Deserialize(strXml);
            // Every public field is compared by value, so a field that Serialize skips fails here.
            foreach (var fiField in typeof(DeviceSettings).GetFields())
                Assert.Equal(fiField.GetValue(dsSettings), fiField.GetValue(dsRead));
        }

        /// <summary>
        /// 16 by 2: row 0 black at x = 0 and x = 9, row 1 white.
        /// </summary>
        private static ImageProcessor SmallImage()
        {
            // Sixteen pixels give exactly two whole bytes a row, and the two rows fall far short
            // of one 24-dot stripe.
            var bBitmap = new SKBitmap(16, 2);
            bBitmap.Erase(SKColors.White);
            bBitmap.SetPixel(0, 0, SKColors.Black);
            bBitmap.SetPixel(9, 0, SKColors.Black);
            return new ImageProcessor(bBitmap);
        }

        [Fact]
        public void ImageProcessorEncodesRowsStripesAndTiff()
        {
            ImageProcessor ipImage = SmallImage();

            // Raster rows run from the right: x = 9 is bit 6 from the left, x = 0 the last bit.
            Assert.Equal(new byte[] { 0x02, 0x01 }, ipImage.TakeStripe1(0));
            // A blank row packs to zero bytes and is reported as having no black pixels.
            Assert.Equal(new byte[] { 0x00, 0x00 }, ipImage.TakeStripe1(1));
            Assert.True(ipImage.LineHasBlackPixels(0));
            Assert.False(ipImage.LineHasBlackPixels(1));

            // 24-dot stripes: three bytes a column, top row in the high bit.
            byte[] abytStripe = ipImage.TakeStripe24(0);
            // Sixteen columns of three bytes give 48 bytes, and rows 2 to 23 lie past the bitmap
            // and stay zero.
            Assert.Equal(48, abytStripe.Length);
            for (int intColumn = 0; intColumn < 16; intColumn++)
            {
                byte bytTop = (intColumn == 0 || intColumn == 9) ? (byte)0x80 : (byte)0x00;
                Assert.Equal(new byte[] { bytTop, 0, 0 }, new[] { abytStripe[intColumn * 3], abytStripe[intColumn * 3 + 1], abytStripe[intColumn * 3 + 2] });
            }

            // Each TIFF row must unpack to the same reversed bit order that TakeStripe1 gives.
            for (int intRow = 0; intRow < 2; intRow++)
                Assert.Equal(ipImage.TakeStripe1(intRow), UnpackBits(ipImage.TakeTIFF(intRow)));
            // The blank row's two equal bytes are one run.
            Assert.Equal(new byte[] { 0xFF, 0x00 }, ipImage.TakeTIFF(1));
        }

        /// <summary>
        /// The inner exception was never thrown, so its stack trace is unset. Logging must still
        /// finish without raising.
        /// </summary>
        [Fact]
        public void DebugLogReportsAnInnerExceptionThatWasNeverThrown()
        {
            Exception eLogged = null;
            try { throw new IOException("sync failed", new InvalidDataException("bad record")); }
            catch (IOException e) { eLogged = e; }
            // Record.Exception returns null when the call throws nothing.
            Assert.Null(Record.Exception(() => DebugLog.WriteException(eLogged)));
        }

        /// <summary>
        /// TIFF PackBits: n below 128 copies n + 1 bytes; n above 128 repeats the next byte 257 - n
        /// times; 128 does nothing.
        /// </summary>
        internal static byte[] UnpackBits(byte[] abytPacked)
        {
            var lstOut = new List<byte>();
            int intPos = 0;
            while (intPos < abytPacked.Length)
            {
                // The header byte decides the kind of run. For example, 0xFF is 255, which repeats
                // the next byte 257 - 255 = 2 times, and that is the blank row's run.
                int intCount = abytPacked[intPos++];
                if (intCount < 128)
                {
                    // The loop runs while intIndex is at most intCount, so a header of 0 copies
                    // one literal byte.
                    for (int intIndex = 0; intIndex <= intCount; intIndex++)
                        lstOut.Add(abytPacked[intPos++]);
                }
                else if (intCount > 128)
                {
                    // The repeated byte takes one input byte, however long its run.
                    byte bytRepeat = abytPacked[intPos++];
                    for (int intIndex = 0; intIndex < 257 - intCount; intIndex++)
                        lstOut.Add(bytRepeat);
                }
            }
            return lstOut.ToArray();
        }
    }
}
