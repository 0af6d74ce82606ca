/*
 * Picks one of two embedded TrueType resources by the bold flag, builds an SKTypeface from that
 * stream and keeps both until disposal. Callers read Typeface and Size, then call Dispose once to
 * release them.
 */
using SkiaSharp;
using System;
using System.IO;

namespace Valtatia.RetailMobility.LabelLayout
{
    internal class Font : IDisposable
    {
        private Stream m_sFontStream = null;
        private bool m_blnDisposed;

        public SKTypeface Typeface { get; }
        public float Size { get; }

        /// <summary>
        /// Loads the embedded typeface for labels
        /// </summary>
        /// <param name="sngSize">Font size</param>
        /// <param name="blnBold">Bold style enabled</param>
        public Font(float sngSize, bool blnBold)
        {
            if (blnBold)
            {
                m_sFontStream = typeof(Font).Assembly.GetManifestResourceStream("Valtatia.RetailMobility.LabelLayout.Resources.tahomabd.ttf");
            }
            else
            {
                m_sFontStream = typeof(Font).Assembly.GetManifestResourceStream("Valtatia.RetailMobility.LabelLayout.Resources.tahoma.ttf");
            }

            // The resource stream is kept as a field rather than closed here, and Dispose closes
            // it only after the typeface.
            Typeface = SKTypeface.FromStream(m_sFontStream, 0);
            // The requested size is scaled by 2.5, so a size of 8 gives 20.
            Size = sngSize * 2.5f;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!m_blnDisposed)
            {
                if (disposing)
                {
                    Typeface.Dispose();
                    m_sFontStream.Dispose();
                    m_sFontStream = null;
                }

                // The flag is set whether or not disposing is true, so later calls release
                // nothing.
                m_blnDisposed = true;
            }
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);

            Dispose(true);
        }
    }
}
