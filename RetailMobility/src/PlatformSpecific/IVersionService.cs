namespace RetailMobility.PlatformSpecific
{
    /// <summary>
    /// The installed app's version, resolved through DependencyService.
    /// </summary>
    public interface IVersionService
    {
        /// <summary>
        /// The version name shown to the user.
        /// </summary>
        string GetVersionName();
    }
}
