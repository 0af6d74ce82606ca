namespace RetailMobility.PlatformSpecific
{
    /// <summary>
    /// The device's success and failure sounds, resolved through DependencyService.
    /// </summary>
    public interface IAudioNotifications
    {
        void EmitSuccess();
        void EmitFailure();
    }
}
