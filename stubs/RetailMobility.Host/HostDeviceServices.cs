// Stand-in for the Android head's platform services (003's AndroidMethods, AudioNotifications,
// AppUpdate and VersionService): closing quits the host, sounds are printed, an update's APK is
// kept in a file beside the database, and the version is the host assembly's.
using System;
using System.IO;
using System.Reflection;
using RetailMobility.Helpers;
using RetailMobility.PlatformSpecific;

namespace RetailMobility.Host
{
    public class HostDeviceServices : IAndroidMethods, IAudioNotifications, IAppUpdate, IVersionService
    {
        private readonly HostDevice m_hdHost;

        public HostDeviceServices(HostDevice hdHost)
        {
            m_hdHost = hdHost;
        }

        private static Version HostVersion => Assembly.GetExecutingAssembly().GetName().Version;

        public void CloseApp()
        {
            m_hdHost.Quit();
        }

        public void EmitSuccess()
        {
            m_hdHost.Log("beep: success");
        }

        public void EmitFailure()
        {
            m_hdHost.Log("beep: failure");
        }

        public bool UpdateCapable => true;

        public string GetPackageName()
        {
            return "com.valtatia.retailmobility.mobile";
        }

        /// <summary>
        /// The version code is the third part of the host assembly's version.
        /// </summary>
        public int GetPackageVersion()
        {
            return HostVersion.Build;
        }

        public string GetVersionName()
        {
            return HostVersion.ToString(3);
        }

        /// <summary>
        /// Keeps the package in update.apk beside the database, where an installer would take it.
        /// </summary>
        public void DoUpdate(byte[] abytApk)
        {
            string strFile = Path.Combine(Globals.AppDataPath, "update.apk");
            File.WriteAllBytes(strFile, abytApk);
            m_hdHost.Log("update: " + abytApk.Length + " bytes kept in " + strFile);
        }
    }
}
