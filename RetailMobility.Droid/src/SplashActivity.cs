/*
 * Serves as the launcher entry, shown with the splash theme. On resume it starts MainActivity,
 * forwarding any shared text from its own intent, and then finishes. NoHistory keeps it off the
 * back stack.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace RetailMobility.Droid
{
    [Activity(Label = "Retail Mobility", Icon = "@drawable/icon", Theme = "@style/SplashScreen", MainLauncher = true, NoHistory = true, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class SplashActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected override void OnResume()
        {
            base.OnResume();
            string strPayload;
            var MainActivityIntent = new Android.Content.Intent(Android.App.Application.Context, typeof(MainActivity));
            // The text extra is copied only when it is present, so MainActivity receives a shared
            // payload just as if it had been launched directly.
            if (Intent != null && Intent.Extras != null && Intent.Extras.ContainsKey(Android.Content.Intent.ExtraText))
            {
                strPayload = Intent.Extras.GetString(Android.Content.Intent.ExtraText);
                MainActivityIntent.PutExtra(Android.Content.Intent.ExtraText, strPayload);
            }
            StartActivity(MainActivityIntent);
            // Finishing here means Back from MainActivity leaves the app instead of returning to
            // the splash screen.
            Finish();
        }
    }
}
