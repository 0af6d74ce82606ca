/*
 * Returns the app's version name from the package manager's info for this package.
 */
using Xamarin.Forms;

namespace RetailMobility.Droid.PlatformDependencies
{
    class VersionService : RetailMobility.PlatformSpecific.IVersionService
    {
        public string GetVersionName()
        {
            return Android.App.Application.Context.ApplicationContext.PackageManager.GetPackageInfo(Android.App.Application.Context.ApplicationContext.PackageName, 0).VersionName;
        }
    }
}
