/*
 * Closes the app by finishing the Activity held in the static field, which must be set first.
 */
using Android.App;

namespace RetailMobility.Droid.PlatformDependencies
{
    public class AndroidMethods : RetailMobility.PlatformSpecific.IAndroidMethods
    {
        public static Activity Activity;

        public void CloseApp()
        {
            Activity.FinishAndRemoveTask();
        }
    }
}
