/*
 * Renders a label bitmap with a vertical barcode down the left edge, the price vertically centred
 * near the right edge, the description in the space between, and a bottom row of stock code,
 * condition code, date and flags. The price is built right to left from a running right edge, and
 * whatever width remains after the price and the barcode column becomes the description width. The
 * code row uses fixed slot widths measured from runs of 'M', so each item keeps its position
 * whether or not earlier items are printed. On any exception the partly drawn bitmap is disposed
 * and the exception rethrown.
 */
using SkiaSharp;

namespace Valtatia.RetailMobility.LabelLayout.Layouts
{
    internal class Layout1 : LayoutBase
    {
        public Layout1(LabelParams lpParams) : base(lpParams)
        {
        }

        public override SKBitmap RenderBitmap()
        {
            SKBitmap bBmp = new SKBitmap(Params.LabelWidthDots, Params.LabelHeightDots);

            PriceDetails cPriceDetails = new PriceDetails(Params.Price);

            // Running right edge of the price, starting 10 dots in from the label's right side;
            // each price piece is placed to its left and then subtracted, so after the price block
            // and the barcode column it holds the description width.
            float sngPricingLineWidth = Params.LabelWidthDots - 10;
            // Despite the name this is a vertical extent: the bottom of the description box, later
            // reduced by one code-font line height.
            float sngCodeDescLineWidth = Params.LabelHeightDots;

            try
            {
                using (SKCanvas cCanvas = new SKCanvas(bBmp))
                using (Font fLabelCodeFont = new Font(Params.LabelCodeFontSize, false))
                using (Font fLabelDescriptionFont = new Font(Params.LabelDescriptionFontSize, false))
                using (Font fLabelPriceFont = new Font(Params.LabelPriceFontSize, true))
                using (Font fLabelCentsFont = new Font(Params.LabelPriceFontSize * 0.5f, true))
                {
                    // MeasureString returns the font's line spacing as the height for any
                    // non-empty text, so this is the price font's line height, used to centre the
                    // price row vertically.
                    var sngFontExtent = TextDraw.MeasureString("#", fLabelPriceFont).Height;

                    // Clear the canvas
                    cCanvas.Clear(Params.BackColor);
                    {
                        // Draw the cents at the baseline of the dollars (very annoying piece of code but it works).

                        if (cPriceDetails.CentsText.Length > 0)
                        {
                            // All three price boxes share this top edge, (LabelHeightDots -
                            // sngFontExtent) / 2; with a 200-dot label and a 50-dot extent that is
                            // 75. TextDraw places each baseline one font size below its box top.
                            var szCents = TextDraw.MeasureString(cPriceDetails.CentsText, fLabelCentsFont);
                            var rCents = new SKRect(
                                sngPricingLineWidth - szCents.Width,
                                (Params.LabelHeightDots - sngFontExtent) / 2f,
                                sngPricingLineWidth,
                                ((Params.LabelHeightDots - sngFontExtent) / 2f) + szCents.Height);

                            TextDraw.DrawString(cCanvas, cPriceDetails.CentsText, fLabelCentsFont, rCents, Params.ForeColor, Params.EnableDebugBounds, Alignment.Near, Alignment.Near);
                            // Example: a 400-dot width gives a start of 390; cents 30 wide,
                            // dollars 80 and the sign 15 leave 265, and a barcode column of 60
                            // plus a 10 margin then leaves 195.
                            sngPricingLineWidth -= szCents.Width;
                        }


                        // Draw the dollars.
                        {
                            var szDollars = TextDraw.MeasureString(cPriceDetails.DollarsText, fLabelPriceFont);
                            var rDollars = new SKRect(
                                sngPricingLineWidth - szDollars.Width,
                                (Params.LabelHeightDots - sngFontExtent) / 2f,
                                sngPricingLineWidth,
                                ((Params.LabelHeightDots - sngFontExtent) / 2f) + szDollars.Height);

                            TextDraw.DrawString(cCanvas, cPriceDetails.DollarsText, fLabelPriceFont, rDollars, Params.ForeColor, Params.EnableDebugBounds, Alignment.Near, Alignment.Near);
                            sngPricingLineWidth -= szDollars.Width;
                        }

                        {
                            // Draw the dollar sign.
                            var szDollarsSym = TextDraw.MeasureString("$", fLabelCentsFont);
                            var rDollarsSym = new SKRect(
                                sngPricingLineWidth - szDollarsSym.Width,
                                (Params.LabelHeightDots - sngFontExtent) / 2f,
                                sngPricingLineWidth,
                                ((Params.LabelHeightDots - sngFontExtent) / 2f) + szDollarsSym.Height);

                            TextDraw.DrawString(cCanvas, "$", fLabelCentsFont, rDollarsSym, Params.ForeColor, Params.EnableDebugBounds, Alignment.Near, Alignment.Near);
                            sngPricingLineWidth -= szDollarsSym.Width;
                        }

                        // Make room for barcode
                        sngPricingLineWidth -= Params.LabelBarcodeSize + Params.LabelBarcodeMargin;
                    }

                    // Draw the CodeDescBox
                    {

                        // Only the height of 'M' is used here, the code-font line height, which
                        // fixes both the bottom of the description box and the top of the code row
                        // at the label's bottom edge.
                        var szNumericalMeasurement = TextDraw.MeasureString("M", fLabelCodeFont);
                        sngCodeDescLineWidth -= szNumericalMeasurement.Height;

                        // The code row begins just right of the barcode column, whether or not the
                        // barcode is printed.
                        int intCodeLeft = Params.LabelBarcodeSize + Params.LabelBarcodeMargin;
                        int intCodeTop = Params.LabelHeightDots - (int)szNumericalMeasurement.Height;
                        // The stock code slot is six 'M' widths wide; text wider than the slot is
                        // clipped to it.
                        szNumericalMeasurement = TextDraw.MeasureString("MMMMMM", fLabelCodeFont);

                        if (Params.IsPrintOptions)
                            if (Params.IsPrintPlu)
                            if (!string.IsNullOrEmpty(Params.StockCode))
                            {
                                var rStockCode = new SKRect(intCodeLeft, intCodeTop,
                                                                         intCodeLeft + szNumericalMeasurement.Width,
                                                                         intCodeTop + szNumericalMeasurement.Height);

                                TextDraw.DrawString(cCanvas, Params.StockCode, fLabelCodeFont, rStockCode, Params.ForeColor, Params.EnableDebugBounds, Alignment.Near, Alignment.Far);
                            }

                        // The slot advance happens even when the stock code is not drawn, keeping
                        // later items in fixed columns.
                        intCodeLeft += (int)szNumericalMeasurement.Width + Params.StockLineSeparatorWidth;

                        // The condition code slot is one 'M' wide.
                        szNumericalMeasurement = TextDraw.MeasureString("M", fLabelCodeFont);
                        if (Params.IsPrintOptions)
                            if (Params.IsPrintCond)
                            if (!string.IsNullOrEmpty(Params.ConditionCode))
                            {
                                var rCondCode = new SKRect(intCodeLeft,
                                                                        intCodeTop,
                                                                        intCodeLeft + szNumericalMeasurement.Width,
                                                                        intCodeTop + szNumericalMeasurement.Height);

                                TextDraw.DrawString(cCanvas, Params.ConditionCode, fLabelCodeFont, rCondCode, Params.ForeColor, Params.EnableDebugBounds, Alignment.Near, Alignment.Far);
                            }

                        intCodeLeft += (int)szNumericalMeasurement.Width + Params.StockLineSeparatorWidth;

                        // The date slot and the flags slot after it are both eight 'M' widths,
                        // matching the eight characters of yyyyMMdd.
                        szNumericalMeasurement = TextDraw.MeasureString("MMMMMMMM", fLabelCodeFont);

                        // Unlike the other code-row items, the date is not gated by
                        // IsPrintOptions.
                        if (Params.IsPrintDate)
                        {
                            var rPrintDate = new SKRect(intCodeLeft,
                                                                     intCodeTop,
                                                                     intCodeLeft + szNumericalMeasurement.Width,
                                                                     intCodeTop + szNumericalMeasurement.Height);

                            TextDraw.DrawString(cCanvas, Params.PrintDate.ToString("yyyyMMdd"), fLabelCodeFont, rPrintDate, Params.ForeColor, Params.EnableDebugBounds, Alignment.Near, Alignment.Far);
                        }

                        intCodeLeft += (int)szNumericalMeasurement.Width + Params.StockLineSeparatorWidth;

                        if (Params.IsPrintOptions)
                            if (Params.IsPrintFlags)
                            if (!string.IsNullOrEmpty(Params.InfoFlags))
                            {
                                var rInfoFlag = new SKRect(intCodeLeft,
                                                                     intCodeTop,
                                                                     intCodeLeft + szNumericalMeasurement.Width,
                                                                     intCodeTop + szNumericalMeasurement.Height);

                                TextDraw.DrawString(cCanvas, Params.InfoFlags, fLabelCodeFont, rInfoFlag, Params.ForeColor, Params.EnableDebugBounds, Alignment.Near, Alignment.Far);
                            }
                    }

                    // Caps the description width at LabelDescriptionWidth; with the example's 195
                    // and a cap of 150, the box becomes 150 wide.
                    if (sngPricingLineWidth > Params.LabelDescriptionWidth)
                        sngPricingLineWidth = Params.LabelDescriptionWidth;

                    // Draw the description

                    if (Params.IsPrintDesc)
                    if (!string.IsNullOrEmpty(Params.Description))
                    {
                        // The description box starts at the barcode column's right edge and spans
                        // from the top of the label down to the code row, with the text wrapped
                        // and centred both ways.
                        var rDescBox = new SKRect(
                            Params.LabelBarcodeSize + Params.LabelBarcodeMargin, 0,
                            Params.LabelBarcodeSize + Params.LabelBarcodeMargin + sngPricingLineWidth, sngCodeDescLineWidth);

                        TextDraw.DrawString(cCanvas, Params.Description, fLabelDescriptionFont, rDescBox, Params.ForeColor, Params.EnableDebugBounds, Alignment.Center, Alignment.Center);
                    }

                    // Draw the barcode.
                    if (Params.IsPrintBarcode)
                        using (var bmpBarcode = BarcodeCODE128.CompileBarcodeBitmapVertical(Params.StockCode, Params.LabelBarcodeSize, Params.LabelHeightDots,
                                                                                            Params.BackColor, Params.ForeColor))
                        {
                            // The barcode bitmap is requested with LabelBarcodeSize and the label
                            // height, drawn at the left edge and centred vertically by its actual
                            // height; the using disposes it after the draw.
                            cCanvas.DrawBitmap(bmpBarcode, 0, (Params.LabelHeightDots - bmpBarcode.Height) / 2);
                        }
                }
            }
            catch
            {
                // A half-drawn label is not returned as if it were whole.
                bBmp.Dispose();
                // A bare throw rethrows the original exception with its stack trace intact.
                throw;
            }

            // The bitmap is not disposed on success; disposing it is left to the caller.
            return bBmp;
        }
    }
}
