/*
 * Renders a label bitmap with the price along the top right, the description wrapped and centred
 * in the space to its left, and a bottom row of stock code, condition code and date starting at
 * the left edge. A horizontal barcode sits in the bottom-right corner, and the info flags take
 * whatever width remains in the code row between the date slot and the barcode. The running width
 * variable is reused: first as the price's right edge, then as the description width, then as the
 * width left in the code row. Failures dispose the bitmap and rethrow.
 */
using SkiaSharp;

namespace Valtatia.RetailMobility.LabelLayout.Layouts
{
    internal class Layout2 : LayoutBase
    {
        public Layout2(LabelParams lpParams) : base(lpParams)
        {
        }

        public override SKBitmap RenderBitmap()
        {
            SKBitmap bBmp = new SKBitmap(Params.LabelWidthDots, Params.LabelHeightDots);

            PriceDetails cPriceDetails = new PriceDetails(Params.Price);

            // Starts at the full label width with no inset; each price piece is placed left of
            // this edge and subtracted from it.
            float sngPricingLineWidth = Params.LabelWidthDots;
            float sngCodeDescLineWidth = Params.LabelHeightDots;

            try
            {
                using (SKCanvas cCanvas = new SKCanvas(bBmp))
                using (Font fLabelCodeFont = new Font(Params.LabelCodeFontSize, false))
                using (Font fLabelDescriptionFont = new Font(Params.LabelDescriptionFontSize, false))
                using (Font fLabelPriceFont = new Font(Params.LabelPriceFontSize, true))
                using (Font fLabelCentsFont = new Font(Params.LabelPriceFontSize * 0.5f, true))
                {
                    var sngFontExtent = TextDraw.MeasureString("#", fLabelPriceFont).Height;

                    // Only the height is used here: the code-font line height, since MeasureString
                    // reports the font's line spacing for any non-empty text.
                    var szNumericalMeasurement = TextDraw.MeasureString("M", fLabelCodeFont);

                    // Bottom of the description box, one code-font line above the label's bottom
                    // edge.
                    sngCodeDescLineWidth -= szNumericalMeasurement.Height;

                    int intCodeLeft = 0; /* Left Place */
                    // Top of the code row, which sits flush with the label's bottom; the cast to
                    // int drops any fraction of the line height.
                    int intCodeTop = Params.LabelHeightDots - (int)szNumericalMeasurement.Height;

                    // Clear the canvas
                    cCanvas.Clear(Params.BackColor);

                    {
                        // Draw the cents at the baseline of the dollars (very annoying piece of code but it works).

                        if (cPriceDetails.CentsText.Length > 0)
                        {
                            var szCents = TextDraw.MeasureString(cPriceDetails.CentsText, fLabelCentsFont);
                            // All price boxes run from the top of the label down to the price
                            // font's line height; the cents box uses the full price height, not
                            // the cents font's own.
                            var rCents = new SKRect(
                                sngPricingLineWidth - szCents.Width,
                                0f,
                                sngPricingLineWidth,
                                sngFontExtent);

                            TextDraw.DrawString(cCanvas, cPriceDetails.CentsText, fLabelCentsFont, rCents, Params.ForeColor, Params.EnableDebugBounds, Alignment.Near, Alignment.Near);

                            sngPricingLineWidth -= szCents.Width;
                        }

                        // Draw the dollars.
                        {
                            var szDollars = TextDraw.MeasureString(cPriceDetails.DollarsText, fLabelPriceFont);
                            var rDollars = new SKRect(
                                sngPricingLineWidth - szDollars.Width,
                                0f,
                                sngPricingLineWidth,
                                sngFontExtent);

                            TextDraw.DrawString(cCanvas, cPriceDetails.DollarsText, fLabelPriceFont, rDollars, Params.ForeColor, Params.EnableDebugBounds, Alignment.Near, Alignment.Near);

                            sngPricingLineWidth -= szDollars.Width;
                        }

                        {
                            // Draw the dollar sign.
                            var szDollarsSym = TextDraw.MeasureString("$", fLabelCentsFont);
                            var rDollarsSym = new SKRect(
                                sngPricingLineWidth - szDollarsSym.Width,
                                0f,
                                sngPricingLineWidth,
                                sngFontExtent);

                            TextDraw.DrawString(cCanvas, "$", fLabelCentsFont, rDollarsSym, Params.ForeColor, Params.EnableDebugBounds, Alignment.Near, Alignment.Near);
                            // Example: width 400, cents 30, dollars 80 and sign 15 leave 255 dots
                            // for the description before the cap.
                            sngPricingLineWidth -= szDollarsSym.Width;
                        }
                    }

                    // Capped at LabelDescriptionWidth; in the example a cap of 200 shrinks 255 to
                    // 200.
                    if (sngPricingLineWidth > Params.LabelDescriptionWidth)
                        sngPricingLineWidth = Params.LabelDescriptionWidth;

                    // Draw the description

                    if (Params.IsPrintDesc)
                    if (!string.IsNullOrEmpty(Params.Description))
                    {
                        // Anchored at x 0 and no wider than the space left of the price, so the
                        // box sits entirely left of the price block; its bottom stops at the code
                        // row.
                        var rDescRect = new SKRect(
                            0, 0,
                            sngPricingLineWidth, sngCodeDescLineWidth);

                        TextDraw.DrawString(cCanvas, Params.Description, fLabelDescriptionFont, rDescRect, Params.ForeColor, Params.EnableDebugBounds, Alignment.Center, Alignment.Center);
                    }

                    // The stock code slot is six 'M' widths at the left edge; longer text is
                    // clipped to the slot.
                    szNumericalMeasurement = TextDraw.MeasureString("MMMMMM", fLabelCodeFont);

                    if (Params.IsPrintOptions)
                        if (Params.IsPrintPlu)
                        if (!string.IsNullOrEmpty(Params.StockCode))
                        {
                            var rStockCode = new SKRect(intCodeLeft, intCodeTop, intCodeLeft + szNumericalMeasurement.Width, intCodeTop + szNumericalMeasurement.Height);

                            TextDraw.DrawString(cCanvas, Params.StockCode, fLabelCodeFont, rStockCode, Params.ForeColor, Params.EnableDebugBounds, Alignment.Near, Alignment.Far);
                        }

                    // Each slot advance runs whether or not its item was drawn, so the date keeps
                    // a fixed column.
                    intCodeLeft += (int)szNumericalMeasurement.Width + Params.StockLineSeparatorWidth;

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

                    // The date slot is eight 'M' widths to hold yyyyMMdd; the date ignores
                    // IsPrintOptions.
                    szNumericalMeasurement = TextDraw.MeasureString("MMMMMMMM", fLabelCodeFont);

                    if (Params.IsPrintDate)
                    {
                        var rPrintDate = new SKRect(intCodeLeft,
                                                                 intCodeTop,
                                                                 intCodeLeft + szNumericalMeasurement.Width,
                                                                 intCodeTop + szNumericalMeasurement.Height);

                        TextDraw.DrawString(cCanvas, Params.PrintDate.ToString("yyyyMMdd"), fLabelCodeFont, rPrintDate, Params.ForeColor, Params.EnableDebugBounds, Alignment.Near, Alignment.Far);
                    }

                    intCodeLeft += (int)szNumericalMeasurement.Width + Params.StockLineSeparatorWidth;

                    // From here the variable means the width left in the code row to the right of
                    // the date slot and its separator.
                    sngPricingLineWidth = Params.LabelWidthDots - intCodeLeft;


                    // Draw the barcode.
                    if (Params.IsPrintBarcode)
                    {
                        // Requested with the stock code and LabelBarcodeSize; the returned
                        // bitmap's own width and height decide where it is placed.
                        using (SKBitmap bmpBarcode = BarcodeCODE128.CompileBarcodeBitmapHorizontalFixedScale(Params.StockCode, Params.LabelBarcodeSize, 2,
                                                                                                             Params.BackColor, Params.ForeColor, 10))
                        {
                            // Draw on the bottom RHS corner

                            SKRect rBarcode = new SKRect(Params.LabelWidthDots - bmpBarcode.Width,
                                                          Params.LabelHeightDots - bmpBarcode.Height,
                                                          Params.LabelWidthDots,
                                                          Params.LabelHeightDots);

                            // Placed so that its bottom-right corner meets the label's
                            // bottom-right corner.
                            cCanvas.DrawBitmap(bmpBarcode, rBarcode.Left, rBarcode.Top);

                            if (Params.EnableDebugBounds)
                            {
                                using (var ptPen = new SKPaint())
                                {
                                    ptPen.Style = SKPaintStyle.Stroke;
                                    ptPen.Color = new SKColor(0, 255, 0);

                                    cCanvas.DrawRect(rBarcode, ptPen);
                                }
                            }

                            // The barcode's width comes off the code-row space, so the flags box
                            // ends where the barcode begins.
                            sngPricingLineWidth -= rBarcode.Width;
                        }
                    }

                    // Flags are drawn only when room remains; for example, width 400 with the code
                    // row ending at 250 and a barcode 120 wide leaves 30 dots.
                    if (sngPricingLineWidth > 0 && Params.IsPrintOptions)
                    {
                        // Only the height of this measurement is used, the code-font line height;
                        // the width comes from the remaining space instead.
                        var szCondMeasure = TextDraw.MeasureString(new string('M', 20), fLabelCodeFont);

                        if (Params.IsPrintFlags)
                        if (!string.IsNullOrEmpty(Params.InfoFlags))
                        {
                            var rInfoFlag = new SKRect(intCodeLeft,
                                                                 intCodeTop,
                                                                 intCodeLeft + sngPricingLineWidth,
                                                                 intCodeTop + szCondMeasure.Height);

                            TextDraw.DrawString(cCanvas, Params.InfoFlags, fLabelCodeFont, rInfoFlag, Params.ForeColor, Params.EnableDebugBounds, Alignment.Near, Alignment.Far);
                        }
                    }
                }
            }
            catch
            {
                // A half-drawn label is not returned as if it were whole.
                bBmp.Dispose();
                // Rethrows with the original stack trace.
                throw;
            }

            // Ownership of the returned bitmap passes to the caller.
            return bBmp;
        }
    }
}
