using System;
using Xamarin.Forms;
using Android.Content;
using Java.IO;

namespace RetailMobility.Droid.PlatformDependencies
{
    public class AppUpdate : RetailMobility.PlatformSpecific.IAppUpdate
    {
        public static Android.App.Activity Activity;

        public bool UpdateCapable
        {
            get
            {
                return true;
            }
        }

        public string GetPackageName()
        {
            return Android.App.Application.Context.PackageName;
        }

        public int GetPackageVersion()
        {
            Android.Content.PM.PackageManager manager = Android.App.Application.Context.PackageManager;
            Android.Content.PM.PackageInfo info = manager.GetPackageInfo(Android.App.Application.Context.PackageName, 0);
            // VersionCode is read from the same package info and cast to int.
            return (int)info.VersionCode;
        }

        public void DoUpdate(byte[] abytApk)
        {
            Android.Content.PM.PackageManager manager = Activity.PackageManager;
            string strPackageName = Activity.PackageName;
            Android.Content.PM.PackageInfo info = manager.GetPackageInfo(strPackageName, 0);
            
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.N)
            {
                // Mkdir creates only the last path level, so each level is made in turn.
                // FileOutputStream then truncates any earlier update.apk before writing.
                File dirData = new File(info.ApplicationInfo.DataDir, "files");
                if (!dirData.Exists())
                    dirData.Mkdir();
                dirData = new File(info.ApplicationInfo.DataDir, "files/updates");
                if (!dirData.Exists())
                    dirData.Mkdir();
                dirData = new File(info.ApplicationInfo.DataDir, "files/updates/update.apk");
                if (!dirData.Exists())
                    dirData.CreateNewFile();
                using (FileOutputStream fos = new FileOutputStream(dirData))
                {
                    fos.Write(abytApk);
                }
                // GetUriForFile needs a provider with this exact authority declared in the
                // manifest, with a path that covers files/updates.
                Android.Net.Uri localUri = Android.Support.V4.Content.FileProvider.GetUriForFile(Activity, "com.valtatia.retailmobility.mobile.updateapkprovider", dirData);
                Android.Content.Intent appUpdateIntent = new Android.Content.Intent("android.intent.action.INSTALL_PACKAGE");
                appUpdateIntent.SetData(localUri);
                // Without this flag, the installer could not open the content URI.
                appUpdateIntent.SetFlags(ActivityFlags.GrantReadUriPermission);
                Activity.StartActivity(appUpdateIntent);
            }
            else
            {
                File dirData = new File(info.ApplicationInfo.DataDir, "files");
                if (!dirData.Exists())
                    dirData.Mkdir();
                // SetExecutable(true, false) and the later SetReadable(true, false) apply to all
                // users, not just the owner. This lets the installer process walk into the private
                // data directory and read the APK by its path.
                dirData.SetExecutable(true, false);
                dirData = new File(info.ApplicationInfo.DataDir, "files/updates");
                if (!dirData.Exists())
                    dirData.Mkdir();
                dirData.SetExecutable(true, false);
                dirData = new File(info.ApplicationInfo.DataDir, "files/updates/update.apk");
                if (!dirData.Exists())
                    dirData.CreateNewFile();
                using (FileOutputStream fos = new FileOutputStream(dirData))
                {
                    fos.Write(abytApk);
                }
                dirData.SetReadable(true, false);
                Android.OS.StrictMode.VmPolicy.Builder localBuilder = new Android.OS.StrictMode.VmPolicy.Builder();
                Android.OS.StrictMode.SetVmPolicy(localBuilder.Build());
                Android.Net.Uri localUri = Android.Net.Uri.FromFile(dirData);
                Android.Content.Intent appUpdateIntent = new Android.Content.Intent("android.intent.action.VIEW");
                appUpdateIntent.SetDataAndType(localUri, "application/vnd.android.package-archive");
                // SetFlags replaces all flags, so GrantReadUriPermission has to be added after it
                // with AddFlags.
                appUpdateIntent.SetFlags(ActivityFlags.NewTask);
                appUpdateIntent.AddFlags(ActivityFlags.GrantReadUriPermission);
                Activity.StartActivity(appUpdateIntent);
            }
        }
    }
}
