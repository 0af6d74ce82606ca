/*
 * Draws the BoxedEntry control on Android as a native text field with a 2-pixel black outline and
 * small padding. When the app setting turns the keyboard off, it stops the soft keyboard from
 * opening on focus. Any property change on the element also serves as a one-shot focus request
 * through its MakeFocus flag.
 */
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using Android.Graphics.Drawables;
using Android.Graphics;
using RetailMobility.Custom_Controls;
using Android.Views;
using System.Reflection;
using RetailMobility.Helpers;

[assembly: ExportRenderer(typeof(BoxedEntry), typeof(RetailMobility.Droid.Custom_Renderers.BoxedEntryRenderer))]
namespace RetailMobility.Droid.Custom_Renderers
{
    public class BoxedEntryRenderer : EntryRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                GradientDrawable gd = new GradientDrawable();
                
                gd.SetStroke(2, Android.Graphics.Color.Black);

                Control.SetBackgroundDrawable(gd);
                Control.SetPadding(5, 5, 1, 1);
                

                if (!Helpers.AppSettings.IsKeyboard)
                {
                    Control.ShowSoftInputOnFocus = false;
                }
            }
            // This sits outside the Control null check, so it runs even before a native control
            // exists. It sets a non-public instance field found by reflection on the runtime type
            // of this renderer.
            if (!Helpers.AppSettings.IsKeyboard)
            {
                FieldInfo fld = this.GetType().GetField("HandleKeyboardOnFocus", BindingFlags.NonPublic | BindingFlags.Instance);
                fld.SetValue(this, false);
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            BoxedEntry entry = Element as BoxedEntry;
            // Every property change checks the flag. It is reset right after, so one request
            // focuses the field once and later property changes do not pull focus again.
            if (entry.MakeFocus)
                entry.Focus();
            entry.MakeFocus = false;
        }
    }
}
