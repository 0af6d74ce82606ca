namespace RetailMobility.PlatformSpecific
{
    /// <summary>
    /// Android-only actions of the app, resolved through DependencyService.
    /// </summary>
    public interface IAndroidMethods
    {
        /// <summary>
        /// Closes the app.
        /// </summary>
        void CloseApp();
    }
}
