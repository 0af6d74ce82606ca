/*
 * Label holds one LabelParams object and renders it through one of two layouts, caching the
 * result. Most properties only pass values through to that object. The constructor subscribes to
 * its Changed event so that a change drops the cached bitmap, and the LayoutSelection setter drops
 * it itself. GetLabelBitmap renders only when nothing is cached. The Label owns the returned
 * bitmap and disposes it on the next reset or in Dispose.
 */
namespace Valtatia.RetailMobility.LabelLayout
{
    using SkiaSharp;
    using System;
    using Layouts;

    public class Label : IDisposable
    {
        /// <summary>
        /// Created once with the label and shared with every layout built in RenderBitmap; each
        /// property except LayoutSelection reads and writes it.
        /// </summary>
        private readonly LabelParams m_lpParams = new LabelParams();
        /// <summary>
        /// Cached render; null means the next GetLabelBitmap call must render again.
        /// </summary>
        private SKBitmap m_bLabelBitmap;
        private bool m_blnDisposed;
        /// <summary>
        /// Kept here rather than in the parameters, so its setter must clear the cache itself.
        /// </summary>
        private LayoutSelectionEnum m_lseLayout;


        /// <summary>
        /// This and the following properties up to BackColor only forward to the parameters; they
        /// clear the cache only through the Changed subscription made in the constructor.
        /// </summary>
        public string StockCode
        {
            get
            {
                return m_lpParams.StockCode;
            }
            set
            {
                m_lpParams.StockCode = value;
            }
        }

        public string Description
        {
            get
            {
                return m_lpParams.Description;
            }
            set
            {
                m_lpParams.Description = value;
            }
        }

        public string ConditionCode
        {
            get
            {
                return m_lpParams.ConditionCode;
            }
            set
            {
                m_lpParams.ConditionCode = value;
            }
        }

        public decimal Price
        {
            get
            {
                return m_lpParams.Price;
            }
            set
            {
                m_lpParams.Price = value;
            }
        }

        public string InfoFlags
        {
            get
            {
                return m_lpParams.InfoFlags;
            }
            set
            {
                m_lpParams.InfoFlags = value;
            }
        }

        public DateTime PrintDate
        {
            get
            {
                return m_lpParams.PrintDate;
            }
            set
            {
                m_lpParams.PrintDate = value;
            }
        }

        public int StockLineSeparatorWidth
        {
            get
            {
                return m_lpParams.StockLineSeparatorWidth;
            }
            set
            {
                m_lpParams.StockLineSeparatorWidth = value;
            }
        }

        public int LabelWidthDots
        {
            get
            {
                return m_lpParams.LabelWidthDots;
            }
            set
            {
                m_lpParams.LabelWidthDots = value;
            }
        }

        public int LabelHeightDots
        {
            get
            {
                return m_lpParams.LabelHeightDots;
            }
            set
            {
                m_lpParams.LabelHeightDots = value;
            }
        }

        public float LabelCodeFontSize
        {
            get
            {
                return m_lpParams.LabelCodeFontSize;
            }
            set
            {
                m_lpParams.LabelCodeFontSize = value;
            }
        }

        public float LabelDescriptionFontSize
        {
            get
            {
                return m_lpParams.LabelDescriptionFontSize;
            }
            set
            {
                m_lpParams.LabelDescriptionFontSize = value;
            }
        }

        public float LabelPriceFontSize
        {
            get
            {
                return m_lpParams.LabelPriceFontSize;
            }
            set
            {
                m_lpParams.LabelPriceFontSize = value;
            }
        }

        public int LabelBarcodeSize
        {
            get
            {
                return m_lpParams.LabelBarcodeSize;
            }
            set
            {
                m_lpParams.LabelBarcodeSize = value;
            }
        }

        public int LabelBarcodeMargin
        {
            get
            {
                return m_lpParams.LabelBarcodeMargin;
            }
            set
            {
                m_lpParams.LabelBarcodeMargin = value;
            }
        }

        public int LabelDescriptionWidth
        {
            get
            {
                return m_lpParams.LabelDescriptionWidth;
            }
            set
            {
                m_lpParams.LabelDescriptionWidth = value;
            }
        }

        public bool IsPrintOptions
        {
            get
            {
                return m_lpParams.IsPrintOptions;
            }
            set
            {
                m_lpParams.IsPrintOptions = value;
            }
        }

        public bool IsPrintDate
        {
            get
            {
                return m_lpParams.IsPrintDate;
            }
            set
            {
                m_lpParams.IsPrintDate = value;
            }
        }

        public bool IsPrintBarcode
        {
            get
            {
                return m_lpParams.IsPrintBarcode;
            }
            set
            {
                m_lpParams.IsPrintBarcode = value;
            }
        }

        public bool IsPrintDesc
        {
            get
            {
                return m_lpParams.IsPrintDesc;
            }
            set
            {
                m_lpParams.IsPrintDesc = value;
            }
        }

        public bool IsPrintPlu
        {
            get
            {
                return m_lpParams.IsPrintPlu;
            }
            set
            {
                m_lpParams.IsPrintPlu = value;
            }
        }

        public bool IsPrintCond
        {
            get
            {
                return m_lpParams.IsPrintCond;
            }
            set
            {
                m_lpParams.IsPrintCond = value;
            }
        }

        public bool IsPrintFlags
        {
            get
            {
                return m_lpParams.IsPrintFlags;
            }
            set
            {
                m_lpParams.IsPrintFlags = value;
            }
        }

        public bool EnableDebugBounds
        {
            get
            {
                return m_lpParams.EnableDebugBounds;
            }
            set
            {
                m_lpParams.EnableDebugBounds = value;
            }
        }

        public SKColor ForeColor
        {
            get
            {
                return m_lpParams.ForeColor;
            }
            set
            {
                m_lpParams.ForeColor = value;
            }
        }

        public SKColor BackColor
        {
            get
            {
                return m_lpParams.BackColor;
            }
            set
            {
                m_lpParams.BackColor = value;
            }
        }

        public LayoutSelectionEnum LayoutSelection
        {
            get
            {
                return m_lseLayout;
            }
            set
            {
                // Comparing first keeps the cache when the same layout is assigned again, so
                // setting Layout2 twice renders only once.
                if (!object.Equals(m_lseLayout, value))
                {
                    m_lseLayout = value;
                    this.ResetBitmap();
                }
            }
        }

        public Label()
        {
            // Every Changed event from the parameters drops the cached bitmap; the handler ignores
            // sender and arguments.
            m_lpParams.Changed += (_, __) => ResetBitmap();
        }

        /// <summary>
        /// The bitmap is disposed as well as forgotten, so a bitmap a caller got earlier from
        /// GetLabelBitmap is no longer usable after a change.
        /// </summary>
        private void ResetBitmap()
        {
            if (m_bLabelBitmap != null)
            {
                m_bLabelBitmap.Dispose();
                m_bLabelBitmap = null;
            }
        }

        /// <summary>
        /// Repeated calls with no change in between return the same instance, and the Label keeps
        /// ownership of it.
        /// </summary>
        public SKBitmap GetLabelBitmap()
        {
            if (m_bLabelBitmap == null)
            {
                m_bLabelBitmap = RenderBitmap();
            }

            return m_bLabelBitmap;
        }

        /// <summary>
        /// A new layout object is built for each render from the current selection and the shared
        /// parameters, and only its bitmap is kept.
        /// </summary>
        private SKBitmap RenderBitmap()
        {
            LayoutBase layout;

            switch (this.LayoutSelection)
            {
                case LayoutSelectionEnum.Layout2:
                    layout = new Layout2(m_lpParams);
                    break;
                case LayoutSelectionEnum.Layout1:
                // Any value other than Layout2, including values outside the named members,
                // renders with Layout1.
                default:
                    layout = new Layout1(m_lpParams);
                    break;
            }

            return layout.RenderBitmap();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!m_blnDisposed)
            {
                if (disposing)
                {
                    if (m_bLabelBitmap != null)
                    {
                        m_bLabelBitmap.Dispose();
                        m_bLabelBitmap = null;
                    }
                }
            }

            // The flag is set outside the check, so after the first call later calls skip the
            // release; a call with disposing false also sets it without releasing anything.
            m_blnDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
