/*
 * Base for label layouts: keeps the shared LabelParams for subclasses, each of which renders one
 * label bitmap in RenderBitmap.
 */
using SkiaSharp;

namespace Valtatia.RetailMobility.LabelLayout.Layouts
{
    internal abstract class LayoutBase
    {
        protected readonly LabelParams Params;

        public abstract SKBitmap RenderBitmap();

        public LayoutBase(LabelParams lpParams)
        {
            this.Params = lpParams;
        }
    }
}
