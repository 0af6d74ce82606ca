/*
 * Holds every input a label layout reads: the printed content, the label size in dots, font and
 * barcode sizes, per-item print switches and colours. Every property setter goes through SetValue,
 * so Changed fires once for each assignment that actually alters a value and not at all for
 * assigning an equal one. The event carries EventArgs.Empty, so a handler learns that something
 * changed but not which property. Content fields start with sample text, and the size fields start
 * at zero until they are assigned.
 */
using System;
using SkiaSharp;

namespace Valtatia.RetailMobility.LabelLayout
{
    internal class LabelParams 
    {
        /// <summary>
        /// Sample content used until a caller assigns real values; Layout1 and Layout2 draw each of
        /// these only when its print switch allows it and the string is not null or empty.
        /// </summary>
        protected string m_strStockCode = "123456";
        protected string m_strDescription = "Product description goes here.";
        protected string m_strConditionCode = "O";
        protected decimal m_decPrice = 999.99M;
        protected string m_strInfoFlags = "*";
        /// <summary>
        /// Captured once when the instance is created, not at render time; both layouts print it as
        /// yyyyMMdd.
        /// </summary>
        protected DateTime m_dtPrintDate = DateTime.Now;
        /// <summary>
        /// Gap in dots added after each fixed-width slot in the bottom code row (stock code,
        /// condition, date).
        /// </summary>
        protected int m_intStockLineSeparatorWidth = 20;
        /// <summary>
        /// Label size in dots; both layouts use these directly as the pixel width and height of the
        /// rendered bitmap.
        /// </summary>
        protected int m_intLabelWidthDots;
        protected int m_intLabelHeightDots;
        protected float m_sngLabelCodeFontSize;
        protected float m_sngLabelDescriptionFontSize;
        /// <summary>
        /// The layouts also draw the cents and the dollar sign at half this size.
        /// </summary>
        protected float m_sngLabelPriceFontSize;
        protected int m_intLabelBarcodeSize;
        protected int m_intLabelBarcodeMargin;
        /// <summary>
        /// Upper bound on the description box width; the layouts shrink the space left beside the
        /// price to this value when that space is larger.
        /// </summary>
        protected int m_intLabelDescriptionWidth;
        /// <summary>
        /// In both layouts this gates the stock code, condition code and info flags, but not the
        /// date, which only IsPrintDate controls.
        /// </summary>
        protected bool m_blnIsPrintOptions = true;
        protected bool m_blnIsPrintDate = true;
        protected bool m_blnIsPrintBarcode = true;
        protected bool m_blnIsPrintDesc = true;
        protected bool m_blnIsPrintPlu = true;
        protected bool m_blnIsPrintCond = true;
        protected bool m_blnIsPrintFlags = true;
        /// <summary>
        /// When set, TextDraw fills each text box in green before drawing the text over it, and
        /// Layout2 also outlines the barcode.
        /// </summary>
        protected bool m_blnEnableDebugBounds;
        protected SKColor m_cForeColor = new SKColor(0, 0, 0);
        protected SKColor m_cBackColor = new SKColor(255, 255, 255);

        public event EventHandler Changed;

        public string StockCode
        {
            get => m_strStockCode;
            set => SetValue(ref m_strStockCode, value);
        }

        public string Description
        {
            get => m_strDescription;
            set => SetValue(ref m_strDescription, value);
        }

        public string ConditionCode
        {
            get => m_strConditionCode;
            set => SetValue(ref m_strConditionCode, value);
        }

        public decimal Price
        {
            get => m_decPrice;
            set => SetValue(ref m_decPrice, value);
        }

        public string InfoFlags
        {
            get => m_strInfoFlags;
            set => SetValue(ref m_strInfoFlags, value);
        }

        public DateTime PrintDate
        {
            get => m_dtPrintDate;
            set => SetValue(ref m_dtPrintDate, value);
        }

        public int StockLineSeparatorWidth
        {
            get => m_intStockLineSeparatorWidth;
            set => SetValue(ref m_intStockLineSeparatorWidth, value);
        }

        public int LabelWidthDots
        {
            get => m_intLabelWidthDots;
            set => SetValue(ref m_intLabelWidthDots, value);
        }

        public int LabelHeightDots
        {
            get => m_intLabelHeightDots;
            set => SetValue(ref m_intLabelHeightDots, value);
        }

        public float LabelCodeFontSize
        {
            get => m_sngLabelCodeFontSize;
            set => SetValue(ref m_sngLabelCodeFontSize, value);
        }

        public float LabelDescriptionFontSize
        {
            get => m_sngLabelDescriptionFontSize;
            set => SetValue(ref m_sngLabelDescriptionFontSize, value);
        }

        public float LabelPriceFontSize
        {
            get => m_sngLabelPriceFontSize;
            set => SetValue(ref m_sngLabelPriceFontSize, value);
        }

        public int LabelBarcodeSize
        {
            get => m_intLabelBarcodeSize;
            set => SetValue(ref m_intLabelBarcodeSize, value);
        }

        public int LabelBarcodeMargin
        {
            get => m_intLabelBarcodeMargin;
            set => SetValue(ref m_intLabelBarcodeMargin, value);
        }

        public int LabelDescriptionWidth
        {
            get => m_intLabelDescriptionWidth;
            set => SetValue(ref m_intLabelDescriptionWidth, value);
        }

        public bool IsPrintOptions
        {
            get => m_blnIsPrintOptions;
            set => SetValue(ref m_blnIsPrintOptions, value);
        }

        public bool IsPrintDate
        {
            get => m_blnIsPrintDate;
            set => SetValue(ref m_blnIsPrintDate, value);
        }

        public bool IsPrintBarcode
        {
            get => m_blnIsPrintBarcode;
            set => SetValue(ref m_blnIsPrintBarcode, value);
        }

        public bool IsPrintDesc
        {
            get => m_blnIsPrintDesc;
            set => SetValue(ref m_blnIsPrintDesc, value);
        }

        public bool IsPrintPlu
        {
            get => m_blnIsPrintPlu;
            set => SetValue(ref m_blnIsPrintPlu, value);
        }

        public bool IsPrintCond
        {
            get => m_blnIsPrintCond;
            set => SetValue(ref m_blnIsPrintCond, value);
        }

        public bool IsPrintFlags
        {
            get => m_blnIsPrintFlags;
            set => SetValue(ref m_blnIsPrintFlags, value);
        }

        public bool EnableDebugBounds
        {
            get => m_blnEnableDebugBounds;
            set => SetValue(ref m_blnEnableDebugBounds, value);
        }

        public SKColor ForeColor
        {
            get => m_cForeColor;
            set => SetValue(ref m_cForeColor, value);
        }

        public SKColor BackColor
        {
            get => m_cBackColor;
            set => SetValue(ref m_cBackColor, value);
        }

        /// <summary>
        /// Stores the value and raises Changed only when object.Equals reports a difference; the
        /// static Equals also copes with a null string on either side. Returns whether a change was
        /// made.
        /// </summary>
        private bool SetValue<T>(ref T tStore, T tValue)
        {
            if (!Equals(tStore, tValue))
            {
                tStore = tValue;
                // Raised after the store, so handlers that read the property see the new value;
                // the null-conditional call skips the raise when nobody has subscribed.
                Changed?.Invoke(this, EventArgs.Empty);

                return true;
            }

            return false;
        }
    }
}
