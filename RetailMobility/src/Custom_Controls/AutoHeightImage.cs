/*
 * An Image whose height follows the aspect ratio of the SkiaSharp bitmap it shows, at whatever
 * width the layout offers. Setting Bitmap stores it, wraps it as the image source and invalidates
 * the measure, and OnMeasure then works out the height from it. With no bitmap the height falls
 * back to DefaultHeight, 100 unless set. Changing DefaultHeight to a double value also forces a
 * new measure.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace RetailMobility.Custom_Controls
{
    public class AutoHeightImage : Image
    {
        private SKBitmap _bitmap;

        static void OnDefaultHeightPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var autoHeightImageControl = bindable as AutoHeightImage;
            if (autoHeightImageControl != null)
            {
                if (newValue is double)
                {
                    autoHeightImageControl.ForceResize();
                }
            }
        }
        public static BindableProperty DefaultHeightProperty =
            BindableProperty.Create("DefaultHeight", typeof(double), typeof(AutoHeightImage), 100.0, BindingMode.TwoWay, propertyChanged: OnDefaultHeightPropertyChanged);

        public SKBitmap Bitmap
        {
            get { return _bitmap; }
            set
            {
                _bitmap = value;
                Source = new SKBitmapImageSource { Bitmap = value };
                ForceResize();
            }
        }

        public double DefaultHeight
        {
            get { return (double)GetValue(DefaultHeightProperty); }
            set { SetValue(DefaultHeightProperty, value); }
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            Size requestedSize;
            if (_bitmap != null)
            {
                // Scales height by the bitmap's ratio: a width of 300 on a 600 by 400 bitmap gives
                // 300 / 600 * 400 = 200.
                requestedSize = new Size(widthConstraint, (widthConstraint / _bitmap.Width * _bitmap.Height));
            }
            else
            {
                requestedSize = new Size(widthConstraint, DefaultHeight);
            }
            // The same size is given as request and minimum, so the layout gets no smaller
            // fallback size.
            return new SizeRequest(requestedSize, requestedSize);
        }

        private void ForceResize()
        {
            InvalidateMeasure();
        }

    }
}
