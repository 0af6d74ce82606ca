/*
 * Measures and draws text with SkiaSharp inside a rectangle: DrawString wraps the text into lines
 * with SplitLines, positions the block with DoAlign, and draws each line through
 * DrawStringClipped, which clips to the rectangle. Heights come from the font's line spacing, so
 * every non-empty line of a given font has the same height, and text that overflows the box is cut
 * off rather than resized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SkiaSharp;

namespace Valtatia.RetailMobility.LabelLayout
{
    /// <summary>
    /// DoAlign reads Near as left or top and Far as right or bottom.
    /// </summary>
    internal enum Alignment
    {
        Near = 0,
        Center = 1,
        Far = 2
    }

    internal static class TextDraw
    {
        /// <summary>
        /// One wrapped line with its measured width and height.
        /// </summary>
        private class Line
        {
            public string Text { get; }
            public float Width { get; }
            public float Height { get; }

            public Line(string strText, float sngWidth, float sngHeight)
            {
                this.Text = strText;
                this.Width = sngWidth;
                this.Height = sngHeight;
            }
        }

        /// <summary>
        /// The vertical position is computed once for the whole block and then advanced by each
        /// line's height; the horizontal position is computed per line, so centred text centres
        /// each line on its own.
        /// </summary>
        public static void DrawString(SKCanvas cCanvas, string strText, Font fFont, SKRect rDisplayRect, SKColor cColor, bool blnEnableDebugBounds, Alignment aHAlign, Alignment aVAlign)
        {
            if (blnEnableDebugBounds)
            {
                using (var cBoundsPaint = new SKPaint())
                {
                    // StrokeAndFill paints a solid green box, and the text drawn afterwards lands
                    // on top of it.
                    cBoundsPaint.Style = SKPaintStyle.StrokeAndFill;
                    cBoundsPaint.Color = new SKColor(0, 255, 0);
                    cCanvas.DrawRect(rDisplayRect, cBoundsPaint);
                }
            }

            var cLines = SplitLines(strText, fFont, rDisplayRect.Width);
            var sngTotalHeight = cLines.Sum(l => l.Height);
            var sngVAlign = DoAlign(aVAlign, rDisplayRect.Top, rDisplayRect.Height, sngTotalHeight);

            foreach (var cLine in cLines)
            {
                var sngHAlign = DoAlign(aHAlign, rDisplayRect.Left, rDisplayRect.Width, cLine.Width);

                DrawStringClipped(cCanvas, cLine.Text, fFont, rDisplayRect, sngHAlign, sngVAlign, cColor);

                sngVAlign += cLine.Height;
            }
        }

        private static void DrawStringClipped(SKCanvas cCanvas, string strText, Font fFont, SKRect rClipRect, float sngX, float sngY, SKColor cColor)
        {
            if(!string.IsNullOrEmpty(strText))
            {
                using (var ptText = new SKPaint())
                {
                    ptText.TextAlign = SKTextAlign.Left;
                    ptText.Typeface = fFont.Typeface;
                    ptText.TextSize = fFont.Size; 
                    ptText.Color = cColor;

                    // Save and Restore bracket the clip so that it does not carry over to later
                    // drawing on the same canvas.
                    cCanvas.Save();
                    cCanvas.ClipRect(rClipRect, SKClipOperation.Intersect);

                    // DrawText takes a baseline y, so adding the font size moves the baseline down
                    // from the top of the line's slot.
                    cCanvas.DrawText(strText, sngX, sngY + fFont.Size /* adjust for line height */, ptText);

                    cCanvas.Restore();
                }
            }  
        }

        /// <summary>
        /// Width is the right edge of the inked glyphs measured from the drawing origin (bounds
        /// width plus the left offset); height is the paint's FontSpacing, the same for any
        /// non-empty text in that font. Null or empty text measures 0 by 0.
        /// </summary>
        public static SKSize MeasureString(string strText, Font fFont)
        {
            float sngHeight;

            if(string.IsNullOrEmpty(strText))
                return new SKSize(0, 0);

            SKRect rBounds = new SKRect();

            using (var ptText = new SKPaint())
            {
                ptText.Typeface = fFont.Typeface;
                ptText.TextSize = fFont.Size;

                ptText.MeasureText(strText, ref rBounds);
                sngHeight = ptText.FontSpacing; 
            }

            return new SKSize(rBounds.Width + rBounds.Left /* Adjust to extent */, sngHeight);   
        }

        /// <summary>
        /// Returns the widest line and the sum of all line heights; blank lines add height but
        /// never affect the width.
        /// </summary>
        public static SKSize MeasureStringWrapped(string strText, Font fFont, float sngWidth)
        {
            var cLines = SplitLines(strText, fFont, sngWidth);

            float sngMaxWidth = 0, sngHeight = 0;

            foreach (var cLine in cLines)
            {
                if (string.IsNullOrEmpty(cLine.Text))
                {
                    sngHeight += cLine.Height;
                    continue;
                }

                if (cLine.Width > sngMaxWidth)
                    sngMaxWidth = cLine.Width;

                sngHeight += cLine.Height;
            }

            return new SKSize(sngMaxWidth, sngHeight);
        }

        /// <summary>
        /// Splits on '\n' into source lines, then on single spaces into words; whitespace-only
        /// tokens from repeated spaces are skipped, and the kept words are rejoined with one space.
        /// </summary>
        private static List<Line> SplitLines(string strText, Font fFont, float sngMaxWidth)
        {
            var cLines = new List<Line>();
            var sbLine = new StringBuilder();

            float sngTargetWidth = 0, sngTargetHeight = 0;

            foreach(string strLine in strText.Split('\n'))
            {
                var blnEOL = true;

                foreach (string strWord in strLine.Split(new[] { ' ' }, StringSplitOptions.None))
                {
                    if (strWord.Trim().Length == 0)
                        continue;

                    blnEOL = false;

                    // Measure the string
                    var sngWordWidth = MeasureString(strWord, fFont).Width;

                    // Flushes the current line when the next word would overflow; when the line is
                    // still empty this adds an empty, zero-height Line, which draws nothing and
                    // takes no space.
                    if (sngTargetWidth + sngWordWidth > sngMaxWidth)
                    {
                        cLines.Add(new Line(sbLine.ToString(), sngTargetWidth, sngTargetHeight));
                        sbLine.Clear();
                        sngTargetWidth = 0;
                        sngTargetHeight = 0;
                    }

                    // Test if the word is larger than the required width
                    if (sngWordWidth > sngMaxWidth)
                    {
                        // Dump whats in the box
                        if (sbLine.Length > 0)
                        {
                            cLines.Add(new Line(sbLine.ToString(), sngTargetWidth, sngTargetHeight));
                            sbLine.Clear();
                            sngTargetWidth = 0;
                            sngTargetHeight = 0;
                        }

                        var szSize = MeasureString(strWord, fFont);
                        // Add it in.
                        cLines.Add(new Line(strWord, szSize.Width, szSize.Height));
                    }
                    else
                    {
                        if (sbLine.Length > 0)
                            sbLine.Append(" " + strWord);
                        else
                            sbLine.Append(strWord);

                        // Measure the string
                        var szSize = MeasureString(sbLine.ToString(), fFont);
                        // Re-measured on the whole joined line, so the spaces between words are
                        // included in the stored width.
                        sngTargetWidth = szSize.Width;
                        sngTargetHeight = szSize.Height;
                    }
                }

                // After the words: a source line with no words becomes a blank line, and any words
                // still pending are flushed as the last line.
                if ((blnEOL) || (sbLine.Length > 0))
                {
                    // A line without words keeps the height of a line of the font.
                    cLines.Add(new Line(sbLine.ToString(), sngTargetWidth, blnEOL ? MeasureString(" ", fFont).Height : sngTargetHeight));
                    sbLine.Clear();
                    sngTargetWidth = 0;
                    sngTargetHeight = 0;
                }
            }

            return cLines;
        }

        /// <summary>
        /// Center clamps to the area's start when the content is larger, while Far does not: with
        /// an area of 10 to 110 and content 40 it gives 40 centred and 70 far; with content 140 it
        /// gives 10 centred and -30 far.
        /// </summary>
        private static float DoAlign(Alignment aAlign, float sngAreaStart, float sngAreaSize, float sngContentSize)
        {
            switch(aAlign)
            {
                case Alignment.Near: // Left or Top
                    return sngAreaStart;
                case Alignment.Center:
                    var sngCenteredStart = sngAreaStart + (sngAreaSize - sngContentSize) / 2; // Work out if it fits
                    if (sngCenteredStart < sngAreaStart)
                        return sngAreaStart;

                    return sngCenteredStart;
                case Alignment.Far: // Right or Bottom
                    return sngAreaStart + (sngAreaSize - sngContentSize);
                default:
                    return sngAreaStart;
            }
        }
    }
}
