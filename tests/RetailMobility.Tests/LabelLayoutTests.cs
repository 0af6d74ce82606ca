using System;
using System.Collections.Generic;
using System.Reflection;
using SkiaSharp;
using Valtatia.RetailMobility.LabelLayout;
using Xunit;

namespace RetailMobility.Tests
{
    /// <summary>
    /// Renders labels through the library's public Label and checks where each layout drew.
    /// </summary>
    public class LabelLayoutTests
    {
        /// <summary>
        /// A 2-inch label at 203 dpi, with the sizes the app uses by default.
        /// </summary>
        internal static Label MakeLabel(LayoutSelectionEnum lseLayout)
        {
            return new Label
            {
                StockCode = "123456",
                Description = "Widget deluxe blue 500g",
                Price = 12.95M,
                ConditionCode = string.Empty,
                InfoFlags = string.Empty,
                LabelWidthDots = 400,
                LabelHeightDots = 240,
                LabelCodeFontSize = 8,
                LabelDescriptionFontSize = 10,
                LabelPriceFontSize = 24,
                LabelBarcodeSize = 60,
                LabelBarcodeMargin = 10,
                LabelDescriptionWidth = 200,
                LayoutSelection = lseLayout,
            };
        }

        internal static int DarkPixels(SKBitmap bBitmap, SKRectI rArea)
        {
            int intCount = 0;
            for (int intY = rArea.Top; intY < rArea.Bottom; intY++)
                for (int intX = rArea.Left; intX < rArea.Right; intX++)
                {
                    SKColor cPixel = bBitmap.GetPixel(intX, intY);
                    if (cPixel.Alpha > 128 && cPixel.Red < 128)
                        intCount++;
                }
            return intCount;
        }

        [Theory]
        // Layout1: vertical barcode on the left, description in the middle, price on the right.
        [InlineData(LayoutSelectionEnum.Layout1, 0, 0, 60, 240, 70, 60, 190, 160, 250, 60, 400, 160)]
        // Layout2: price top right, description on the left, horizontal barcode bottom right.
        [InlineData(LayoutSelectionEnum.Layout2, 250, 180, 400, 240, 0, 70, 200, 170, 250, 0, 400, 70)]
        public void LayoutDrawsPriceDescriptionAndBarcodeWhereItPutsThem(LayoutSelectionEnum lseLayout,
            int intBarL, int intBarT, int intBarR, int intBarB,
            int intDescL, int intDescT, int intDescR, int intDescB,
            int intPriceL, int intPriceT, int intPriceR, int intPriceB)
        {
            var rBarcode = new SKRectI(intBarL, intBarT, intBarR, intBarB);
            var rDescription = new SKRectI(intDescL, intDescT, intDescR, intDescB);
            var rPrice = new SKRectI(intPriceL, intPriceT, intPriceR, intPriceB);

            using (Label lLabel = MakeLabel(lseLayout))
            {
                SKBitmap bBitmap = lLabel.GetLabelBitmap();
                Assert.Equal(400, bBitmap.Width);
                Assert.Equal(240, bBitmap.Height);
                Assert.True(DarkPixels(bBitmap, rPrice) > 200, "price");
                Assert.True(DarkPixels(bBitmap, rDescription) > 200, "description");
                Assert.True(DarkPixels(bBitmap, rBarcode) > 1000, "barcode");

                lLabel.IsPrintDesc = false;
                lLabel.IsPrintBarcode = false;
                bBitmap = lLabel.GetLabelBitmap();
                Assert.Equal(0, DarkPixels(bBitmap, rDescription));
                Assert.Equal(0, DarkPixels(bBitmap, rBarcode));
                Assert.True(DarkPixels(bBitmap, rPrice) > 200, "price stays");

                // A stock code that CODE128 cannot encode fails the label instead of leaving
                // its barcode out.
                lLabel.IsPrintBarcode = true;
                lLabel.StockCode = "12\u00E9";
                Assert.Throws<ArgumentException>(() => lLabel.GetLabelBitmap());
            }
        }

        [Fact]
        public void CodeLineHonoursPluConditionAndFlagSwitches()
        {
            // The code line runs along the bottom: stock code, condition, date, flags.
            using (Label lLabel = MakeLabel(LayoutSelectionEnum.Layout2))
            {
                lLabel.ConditionCode = "N";
                lLabel.InfoFlags = "*";
                lLabel.IsPrintDate = false;
                var rCodeLine = new SKRectI(0, 215, 250, 240);
                Assert.True(DarkPixels(lLabel.GetLabelBitmap(), rCodeLine) > 50);

                lLabel.IsPrintPlu = false;
                lLabel.IsPrintCond = false;
                lLabel.IsPrintFlags = false;
                Assert.Equal(0, DarkPixels(lLabel.GetLabelBitmap(), rCodeLine));
            }
        }

        [Theory]
        // Code B throughout: start B, 'A', 'B', checksum 104 + 33 + 2 * 34 = 205 mod 103 = 102, stop.
        [InlineData("AB", new[] { 104, 33, 34, 102, 106 })]
        // Leading digit pairs start in code C: 105 + 12 + 2 * 34 + 3 * 56 = 353 mod 103 = 44.
        [InlineData("123456", new[] { 105, 12, 34, 56, 44, 106 })]
        // A run of three digits after a letter switches to code C (99): 104 + 33 + 198 + 36 + 136 = 507 mod 103 = 95.
        [InlineData("A1234", new[] { 104, 33, 99, 12, 34, 95, 106 })]
        // An odd digit left over in code C switches back to code B (100): 105 + 12 + 68 + 300 + 84 = 569 mod 103 = 54.
        [InlineData("12345", new[] { 105, 12, 34, 100, 21, 54, 106 })]
        public void Code128EncodesStartSwitchesChecksumAndStop(string strData, int[] aintExpected)
        {
            MethodInfo miSymbols = typeof(BarcodeCODE128).GetMethod("GetCode128Symbols", BindingFlags.NonPublic | BindingFlags.Static);
            var lstSymbols = (List<int>)miSymbols.Invoke(null, new object[] { strData });
            Assert.Equal(aintExpected, lstSymbols.ToArray());

            // Each symbol is 11 modules wide and the stop 13, starting with a bar.
            byte[] abytPixels = BarcodeCODE128.CompileBarcode(strData);
            Assert.Equal(11 * (aintExpected.Length - 1) + 13, abytPixels.Length);
            Assert.NotEqual(0, abytPixels[0]);
            Assert.NotEqual(0, abytPixels[abytPixels.Length - 1]);
        }

        [Fact]
        public void BarcodeBitmapsKeepTheirPixelsAfterACollection()
        {
            using (SKBitmap bHorizontal = BarcodeCODE128.CompileBarcodeBitmapHorizontalFixedScale("123456", 200, 2, SKColors.White, SKColors.Black, 10))
            using (SKBitmap bVertical = BarcodeCODE128.CompileBarcodeBitmapVertical("123456", 60, 240, SKColors.White, SKColors.Black))
            {
                // The collector compacts and the freed memory is filled with something else.
                for (int intPass = 0; intPass < 5; intPass++)
                {
                    GC.Collect(2, GCCollectionMode.Forced, true, true);
                    Array.Fill(new SKColor[bHorizontal.Width * bHorizontal.Height], new SKColor(1, 2, 3, 4));
                    Array.Fill(new SKColor[bVertical.Width * bVertical.Height], new SKColor(1, 2, 3, 4));
                }
                // Left margin, and the stop's last bar at the top of the reversed vertical code.
                Assert.Equal(SKColors.White, bHorizontal.GetPixel(0, 0));
                Assert.Equal(SKColors.Black, bVertical.GetPixel(0, 0));
            }
        }

        [Theory]
        [InlineData("12.95", 12, 95, "12.", "95")]
        [InlineData("12.00", 12, 0, "12", "")]
        [InlineData("0.05", 0, 5, "0.", "05")]
        public void PriceDetailsSplitDollarsAndCents(string strPrice, int intDollars, int intCents, string strDollars, string strCents)
        {
            var pdDetails = new PriceDetails(decimal.Parse(strPrice, System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal(intDollars, pdDetails.Dollars);
            Assert.Equal(intCents, pdDetails.Cents);
            Assert.Equal(strDollars, pdDetails.DollarsText);
            Assert.Equal(strCents, pdDetails.CentsText);
        }
    }
}
