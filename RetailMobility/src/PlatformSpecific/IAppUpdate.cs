namespace RetailMobility.PlatformSpecific
{
    /// <summary>
    /// Installs a new version of the app, resolved through DependencyService.
    /// </summary>
    public interface IAppUpdate
    {
        /// <summary>
        /// Whether this platform can install an update.
        /// </summary>
        bool UpdateCapable { get; }

        /// <summary>
        /// The installed package's name.
        /// </summary>
        string GetPackageName();

        /// <summary>
        /// The installed package's version code.
        /// </summary>
        int GetPackageVersion();

        /// <summary>
        /// Installs the given package file.
        /// </summary>
        void DoUpdate(byte[] abytApk);
    }
}
