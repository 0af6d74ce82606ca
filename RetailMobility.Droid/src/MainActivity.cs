/*
 * Android entry point for the shared Forms app. In OnCreate the order matters: both frameworks are
 * set up first, then the platform services get the activity and are registered, and App is created
 * last so that anything it builds can already resolve those services. Permission results are
 * passed on to Xamarin.Essentials, and the shared globals are released when the activity goes
 * away.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using RetailMobility.Droid.PlatformDependencies;
using RetailMobility.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace RetailMobility.Droid
{
    /// <summary>
    /// The app's activity: starts Xamarin.Essentials and Xamarin.Forms, hands the platform services
    /// their activity, registers them with DependencyService and loads the app; the sync and
    /// discovery servers stop when it is destroyed.
    /// </summary>
    [Activity(Label = "Retail Mobility", Icon = "@drawable/icon", Theme = "@style/MainTheme", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Forms.Init(this, savedInstanceState);

            // These three services take the activity through static fields, so it must be set
            // before anything resolves them; a recreated activity replaces the value.
            AndroidMethods.Activity = this;
            AppUpdate.Activity = this;
            BluetoothClient.Activity = this;

            // Register only records each type; DependencyService makes an instance when Get first
            // asks for it.
            DependencyService.Register<AndroidMethods>();
            DependencyService.Register<AppUpdate>();
            DependencyService.Register<AudioNotifications>();
            DependencyService.Register<BluetoothClient>();
            DependencyService.Register<VersionService>();

            LoadApplication(new App());
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Essentials needs these results to complete the permission requests it has pending.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnDestroy()
        {
            // Runs before base.OnDestroy so the globals App initialised are released while the
            // activity still exists.
            Globals.Uninitialize();
            base.OnDestroy();
        }
    }
}
