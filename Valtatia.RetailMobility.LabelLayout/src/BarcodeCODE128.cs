namespace Valtatia.RetailMobility.LabelLayout
{
    using System.Collections.Generic;
    using SkiaSharp;
    using System;
    using System.Runtime.InteropServices;

    internal class BarcodeCODE128
    {
        #region internal consts

        private static readonly Code128Data[] m_cdChars = BuildBarcodeData();

        private static readonly int[] m_intStart = { 103, 104, 105 };

        private static readonly int[,] m_intCodeSwitch = {{-1, 100, 99}, {101, -1, 99}, {101, 100, -1}};

        private static readonly int m_intStop = 106;

        #endregion

        #region Build Barcode Patterns

        private static Code128Data[] BuildBarcodeData()
        {
            var dataPatterns = new List<Code128Data>();

            dataPatterns.Add(new Code128Data(new byte[] { 2, 1, 2, 2, 2, 2 }));
            dataPatterns.Add(new Code128Data(new byte[] { 2, 2, 2, 1, 2, 2 }));
            dataPatterns.Add(new Code128Data(new byte[] { 2, 2, 2, 2, 2, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 2, 1, 2, 2, 3 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 2, 1, 3, 2, 2 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 3, 1, 2, 2, 2 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 2, 2, 2, 1, 3 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 2, 2, 3, 1, 2 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 3, 2, 2, 1, 2 }));
            dataPatterns.Add(new Code128Data(new byte[] { 2, 2, 1, 2, 1, 3 }));
            dataPatterns.Add(new Code128Data(new byte[] { 2, 2, 1, 3, 1, 2 }));
            dataPatterns.Add(new Code128Data(new byte[] { 2, 3, 1, 2, 1, 2 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 1, 2, 2, 3, 2 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 2, 2, 1, 3, 2 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 2, 2, 2, 3, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 1, 3, 2, 2, 2 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 2, 3, 1, 2, 2 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 2, 3, 2, 2, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 2, 2, 3, 2, 1, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 2, 2, 1, 1, 3, 2 }));
            dataPatterns.Add(new Code128Data(new byte[] { 2, 2, 1, 2, 3, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 2, 1, 3, 2, 1, 2 }));
            dataPatterns.Add(new Code128Data(new byte[] { 2, 2, 3, 1, 1, 2 }));
            dataPatterns.Add(new Code128Data(new byte[] { 3, 1, 2, 1, 3, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 3, 1, 1, 2, 2, 2 }));
            dataPatterns.Add(new Code128Data(new byte[] { 3, 2, 1, 1, 2, 2 }));
            dataPatterns.Add(new Code128Data(new byte[] { 3, 2, 1, 2, 2, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 3, 1, 2, 2, 1, 2 }));
            dataPatterns.Add(new Code128Data(new byte[] { 3, 2, 2, 1, 1, 2 }));
            dataPatterns.Add(new Code128Data(new byte[] { 3, 2, 2, 2, 1, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 2, 1, 2, 1, 2, 3 }));
            dataPatterns.Add(new Code128Data(new byte[] { 2, 1, 2, 3, 2, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 2, 3, 2, 1, 2, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 1, 1, 3, 2, 3 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 3, 1, 1, 2, 3 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 3, 1, 3, 2, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 1, 2, 3, 1, 3 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 3, 2, 1, 1, 3 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 3, 2, 3, 1, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 2, 1, 1, 3, 1, 3 }));
            dataPatterns.Add(new Code128Data(new byte[] { 2, 3, 1, 1, 1, 3 }));
            dataPatterns.Add(new Code128Data(new byte[] { 2, 3, 1, 3, 1, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 1, 2, 1, 3, 3 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 1, 2, 3, 3, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 3, 2, 1, 3, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 1, 3, 1, 2, 3 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 1, 3, 3, 2, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 3, 3, 1, 2, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 3, 1, 3, 1, 2, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 2, 1, 1, 3, 3, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 2, 3, 1, 1, 3, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 2, 1, 3, 1, 1, 3 }));
            dataPatterns.Add(new Code128Data(new byte[] { 2, 1, 3, 3, 1, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 2, 1, 3, 1, 3, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 3, 1, 1, 1, 2, 3 }));
            dataPatterns.Add(new Code128Data(new byte[] { 3, 1, 1, 3, 2, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 3, 3, 1, 1, 2, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 3, 1, 2, 1, 1, 3 }));
            dataPatterns.Add(new Code128Data(new byte[] { 3, 1, 2, 3, 1, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 3, 3, 2, 1, 1, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 3, 1, 4, 1, 1, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 2, 2, 1, 4, 1, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 4, 3, 1, 1, 1, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 1, 1, 2, 2, 4 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 1, 1, 4, 2, 2 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 2, 1, 1, 2, 4 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 2, 1, 4, 2, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 4, 1, 1, 2, 2 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 4, 1, 2, 2, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 1, 2, 2, 1, 4 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 1, 2, 4, 1, 2 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 2, 2, 1, 1, 4 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 2, 2, 4, 1, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 4, 2, 1, 1, 2 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 4, 2, 2, 1, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 2, 4, 1, 2, 1, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 2, 2, 1, 1, 1, 4 }));
            dataPatterns.Add(new Code128Data(new byte[] { 4, 1, 3, 1, 1, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 2, 4, 1, 1, 1, 2 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 3, 4, 1, 1, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 1, 1, 2, 4, 2 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 2, 1, 1, 4, 2 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 2, 1, 2, 4, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 1, 4, 2, 1, 2 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 2, 4, 1, 1, 2 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 2, 4, 2, 1, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 4, 1, 1, 2, 1, 2 }));
            dataPatterns.Add(new Code128Data(new byte[] { 4, 2, 1, 1, 1, 2 }));
            dataPatterns.Add(new Code128Data(new byte[] { 4, 2, 1, 2, 1, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 2, 1, 2, 1, 4, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 2, 1, 4, 1, 2, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 4, 1, 2, 1, 2, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 1, 1, 1, 4, 3 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 1, 1, 3, 4, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 3, 1, 1, 4, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 1, 4, 1, 1, 3 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 1, 4, 3, 1, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 4, 1, 1, 1, 1, 3 }));
            dataPatterns.Add(new Code128Data(new byte[] { 4, 1, 1, 3, 1, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 1, 3, 1, 4, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 1, 1, 4, 1, 3, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 3, 1, 1, 1, 4, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 4, 1, 1, 1, 3, 1 }));
            dataPatterns.Add(new Code128Data(new byte[] { 2, 1, 1, 4, 1, 2 }));
            dataPatterns.Add(new Code128Data(new byte[] { 2, 1, 1, 2, 1, 4 }));
            dataPatterns.Add(new Code128Data(new byte[] { 2, 1, 1, 2, 3, 2 }));
            dataPatterns.Add(new Code128Data(new byte[] { 2, 3, 3, 1, 1, 1, 2 }));
            dataPatterns.Add(new Code128Data(new byte[] { 2, 1, 1, 1, 3, 3 }));
            return dataPatterns.ToArray();
        }

        private class Code128Data
        {
            private byte[] m_abytWidthData;

            public Code128Data(params byte[] abytWidthData)
            {
                this.m_abytWidthData = abytWidthData;
            }

            public byte[] WidthData
            {
                get
                {
                    return this.m_abytWidthData;
                }
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Compiles a barcode then returns a bitmap which is a vertical line representing the barcode data
        /// </summary>
        /// <param name="strData">Data to encode</param>
        /// <param name="intAvailableHeight">Height of the label</param>
        /// <param name="cBackColor">The backcolor of the barcode</param>
        /// <param name="cForeColor">The forecolor of the barcode</param>
        /// <param name="intWidth">width of the barcode</param>
        /// <returns>A bitmap vertically representing the barcode data</returns>
        public static SKBitmap CompileBarcodeBitmapVertical(string strData, int intWidth, int intAvailableHeight, SKColor cBackColor, SKColor cForeColor)
        {
            byte[] abytPixels;
            SKBitmap sImage;

            abytPixels = CompileBarcode(strData);
            // The scaling to fit the barcode
            var intScale = (int)(intAvailableHeight / (double)abytPixels.Length);
            int intHeight = (abytPixels.Length * intScale);

            byte byt;
            // Rotate the barcode array so that it fits vertically instead of horizontally on the label
            Array.Reverse(abytPixels);

            SKColor[] colors = new SKColor[intWidth * intHeight];
            int colorsIndex = 0;

            // Loop through lines (vertical)
            for (int intY = 0; (intY <= (abytPixels.Length - 1)); intY++)
            {
                byt = abytPixels[intY];

                // For each entry within the line depending on scale
                // e.g. A scale of 2 will make two of the same line next to each other
                for (int intScaleCount = 0; (intScaleCount <= (intScale - 1)); intScaleCount++)
                {
                    if (byt != 0)
                    {
                        // If the barcode contains a bar at the current point,
                        // draw the foreground colour across the label
                        for (int intX = 0; (intX < intWidth); intX++)
                        {
                            colors[colorsIndex] = cForeColor;
                            colorsIndex++;
                        }
                    }
                    else
                    {
                        // If the barcode contains a space at the current point,
                        // draw the blank colour across the label
                        for (int intX = 0; (intX < intWidth); intX++)
                        {
                            colors[colorsIndex] = cBackColor;
                            colorsIndex++;
                        }
                    }
                }
            }

            // Create a new bitmap and assign the pixel height
            sImage = new SKBitmap(intWidth, intHeight, SKColorType.Bgra8888, SKAlphaType.Opaque);

            // The colours stay pinned until the bitmap releases its pixels.
            var pins = GCHandle.Alloc(colors, GCHandleType.Pinned);
            var info = new SKImageInfo(sImage.Width, sImage.Height, SKColorType.Bgra8888, SKAlphaType.Unpremul);
            sImage.InstallPixels(info, pins.AddrOfPinnedObject(), info.RowBytes, (addr, ctx) => pins.Free());

            return sImage;
        }

        /// <summary>
        /// Compiles a barcode then returns a bitmap which is a horizontal line representing the barcode data
        /// </summary>
        /// <param name="strData">Data to encode</param>
        /// <param name="intHeight">Height of the bitmap</param>
        /// <param name="cBackColor">The backcolor of the barcode</param>
        /// <param name="cForeColor">The forecolor of the barcode</param>
        /// <param name="intMaxWidth">intMaxWidth of the barcode</param>
        /// <returns>A bitmap horizontally representing the barcode data</returns>
        public static SKBitmap CompileBarcodeBitmapHorizontal(string strData, int intHeight, int intMaxWidth, SKColor cBackColor, SKColor cForeColor, int intMargins)
        {
            return GenerateBarcodeHorizontal(CompileBarcode(strData), intHeight, (int)((intMaxWidth - (intMargins * 2)) / (double)CompileBarcode(strData).Length), cBackColor, cForeColor, intMargins);
        }

        /// <summary>
        /// Compiles a barcode then returns a bitmap which is a horizontal line representing the barcode data
        /// </summary>
        /// <param name="strData">Data to encode</param>
        /// <param name="intHeight">Height of the bitmap</param>
        /// <param name="cBackColor">The backcolor of the barcode</param>
        /// <param name="cForeColor">The forecolor of the barcode</param>
        /// <param name="intScale">The scale to use for the barcode</param>
        /// <returns>A bitmap horizontally representing the barcode data</returns>
        public static SKBitmap CompileBarcodeBitmapHorizontalFixedScale(string strData, int intHeight, int intScale, SKColor cBackColor, SKColor cForeColor, int intMargins)
        {
            return GenerateBarcodeHorizontal(CompileBarcode(strData), intHeight, intScale, cBackColor, cForeColor, intMargins);
        }

        
        /// <summary>
        /// Creates a bitmap from the pixel widths of a barcode (where each int in pixel widths relates to a black or white position according to barcode symbology)
        /// </summary>
        /// <param name="abytPixels">Barcode pixels, where non-zero entries are bars</param>
        /// <param name="intHeight">Height of the generated bitmap</param>
        /// <param name="intScale">How much "bleed" the barcode has</param>
        /// <param name="cBackColor">Backcolor of the barcode</param>
        /// <param name="cForeColor">Forecolor of the barcode</param>
        /// <param name="intMargins">Whitespace margins for the barcode</param>
        /// <returns>A barcode in a bitmap laid out horizontally</returns>
        private static SKBitmap GenerateBarcodeHorizontal(byte[] abytPixels, int intHeight, int intScale, SKColor cBackColor, SKColor cForeColor, int intMargins)
        {
            SKBitmap sImage;
            byte byt;
            int colorsIndex;

            // Work out the total image width
            int intImageWidth = (abytPixels.Length * intScale) + (intMargins * 2);
            int intArrayPosition;

            // Loop through the image height
            SKColor[] colors = new SKColor[intHeight * intImageWidth];
            colorsIndex = 0;

            for (int y = 0; y < intHeight; y++)
            {
                // Reset the pixel position to 0 so the new line starts there
                intArrayPosition = 0;

                // Fill the horizontal whitespace on the left with colour
                while (intArrayPosition < intMargins)
                {
                    colors[colorsIndex] = cBackColor;
                    colorsIndex++;
                    intArrayPosition++;
                }

                // Start filling colour from the left whitespace to the bitmap width
                intArrayPosition = 0;
                while (intArrayPosition <= abytPixels.Length - 1)
                {
                    byt = abytPixels[intArrayPosition];

                    // Loop through each of the barcode pixel widths and scale it accordingly
                    for (int intNarrow = 0; (intNarrow <= (intScale - 1)); intNarrow++)
                    {
                        // If there is a mark at a certain point color it the foreground
                        if (byt != 0)
                        {
                            colors[colorsIndex] = cForeColor;
                        }
                        else
                        {
                            // else color it as whitespace
                            colors[colorsIndex] = cBackColor;
                        }

                        colorsIndex++;
                    }

                    intArrayPosition++;
                }

                // Fille the horizontal whitespace on the right with colour
                intArrayPosition = 0;
                while (intArrayPosition < intMargins)
                {
                    colors[colorsIndex] = cBackColor;
                    colorsIndex++;
                    intArrayPosition++;
                }
            }

            // Create a new bitmap and assign the pixel height
            sImage = new SKBitmap(intImageWidth, intHeight, SKColorType.Bgra8888, SKAlphaType.Opaque);

            // The colours stay pinned until the bitmap releases its pixels.
            var pins = GCHandle.Alloc(colors, GCHandleType.Pinned);
            var info = new SKImageInfo(sImage.Width, sImage.Height, SKColorType.Bgra8888, SKAlphaType.Unpremul);
            sImage.InstallPixels(info, pins.AddrOfPinnedObject(), info.RowBytes, (addr, ctx) => pins.Free());

            return sImage;
        }

        /// <summary>
        /// Theres no need to generate a whole bitmap if all you need to know is how long a barcode is for a certain set of input
        /// </summary>
        /// <param name="strData">The barcode data</param>
        /// <returns>Width in pixels</returns>

        public static int MeasureBarcodeBitmap(string strData)
        {
            return CompileBarcode(strData).Length;
        }

        /// <summary>
        /// Accepts barcode data and returns an array of character heights
        /// </summary>
        /// <param name="strData">String of barcode symbology</param>
        /// <returns>the barcode array where high points mean a black line and low points are white</returns>
        public static byte[] CompileBarcode(string strData)
        {
            byte[] abytPixels;
            var lstPixels = new List<byte>();
            byte byt;

            abytPixels = CompileCode128BarcodeWidths(strData);

            byt = 255;
            for (int intPixel = 0; (intPixel <= (abytPixels.Length - 1)); intPixel++)
            {
                for (int intPixelRepeat = 0; (intPixelRepeat <= (abytPixels[intPixel] - 1)); intPixelRepeat++)
                {
                    lstPixels.Add(byt);
                }

                byt = (byte)(~byt);
            }

            return lstPixels.ToArray();
        }

        private static byte[] CompileCode128BarcodeWidths(string strData)
        {
            return GetCode128Widths(GetCode128Symbols(strData));
        }

        private static List<int> GetCode128Symbols(string strData)
        {
            List<char> lstChars;
            List<int> lstValues;
            int intCodeState;

            lstChars = new List<char>();

            for (int intChar = 0; (intChar <= (strData.Length - 1)); intChar++)
            {
                lstChars.Add(strData.ToCharArray()[intChar]);
            }

            // Determine if the string starts with two digits, by which the start character can be
            // determined.
            lstValues = new List<int>();

            if (lstChars.Count > 1 && (IsNumber(lstChars[0])) && (IsNumber(lstChars[1])))
            {
                lstValues.Add(m_intStart[2]);
                intCodeState = 2;
            }
            else
            {
                lstValues.Add(m_intStart[1]);
                intCodeState = 1;
            }

            for (int intChar = 0; intChar <= (lstChars.Count - 1); intChar++)
            {
                if (intCodeState == 1)
                {
                    if ((lstChars.Count > (intChar + 2)) && IsNumber(lstChars[intChar]) && IsNumber(lstChars[intChar + 1]) && IsNumber(lstChars[intChar + 2]))
                    {
                        lstValues.Add(m_intCodeSwitch[1, 2]);
                        intCodeState = 2;
                        lstValues.Add(EncodeCodeC(lstChars[intChar], lstChars[intChar + 1]));
                        intChar += 1;
                    }
                    else
                    {
                        lstValues.Add(EncodeCodeB(lstChars[intChar]));
                    }
                }
                else if (intCodeState == 2)
                {
                    if (lstChars.Count <= intChar + 1)
                    {
                        lstValues.Add(m_intCodeSwitch[2, 1]);
                        intCodeState = 1;
                        lstValues.Add(EncodeCodeB(lstChars[intChar]));
                    }
                    else if (IsNumber(lstChars[intChar]) == false || IsNumber(lstChars[intChar + 1]) == false)
                    {
                        lstValues.Add(m_intCodeSwitch[2, 1]);
                        intCodeState = 1;
                        lstValues.Add(EncodeCodeB(lstChars[intChar]));
                    }
                    else
                    {
                        lstValues.Add(EncodeCodeC(lstChars[intChar], lstChars[intChar + 1]));
                        intChar += 1;
                    }
                }
            }

            lstValues.Add(CalculateCode128Checksum(lstValues));
            lstValues.Add(m_intStop);
            return lstValues;
        }

        private static int EncodeCodeC(char chrChar1, char chrChar2)
        {
            return ((chrChar1 - '0') * 10) + (chrChar2 - '0');
        }

        private static int EncodeCodeB(char chrChar)
        {
            if (chrChar < ' ' || chrChar > '\x7F')
                throw new ArgumentException("CODE128 set B cannot encode the character '" + chrChar + "'.");
            return (chrChar - 32);
        }

        private static bool IsNumber(char chrChar)
        {
            return chrChar >= '0' && chrChar <= '9';
        }

        private static byte CalculateCode128Checksum(List<int> lstValues)
        {
            int intChecksum;

            // Start with the start character, which doesn't multiply
            intChecksum = lstValues[0];

            for (int intValue = 1; intValue <= (lstValues.Count - 1); intValue++)
            {
                intChecksum += lstValues[intValue] * intValue;
            }

            return (byte)(intChecksum % 103);
        }

        private static byte[] GetCode128Widths(List<int> lstValues)
        {
            List<byte> lstPixels;

            lstPixels = new List<byte>();

            foreach (int intValue in lstValues)
            {
                lstPixels.AddRange(m_cdChars[intValue].WidthData);
            }

            return lstPixels.ToArray();
        }

        #endregion
    }
}
