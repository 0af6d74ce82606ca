// Stand-in for SkiaSharp.Views.Forms' SKCanvasView (not served here): the project only declares a
// field of this type and never draws on it.
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    /// <summary>
    /// A view that SkiaSharp draws on.
    /// </summary>
    public class SKCanvasView : View
    {
    }
}
