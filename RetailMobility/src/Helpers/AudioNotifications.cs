using RetailMobility.PlatformSpecific;
using Xamarin.Forms;

namespace RetailMobility.Helpers
{
    /// <summary>
    /// Plays the device's success and failure sounds through DependencyService's IAudioNotifications.
    /// </summary>
    public static class AudioNotifications
    {
        public static void EmitSuccess()
        {
            DependencyService.Get<IAudioNotifications>().EmitSuccess();
        }

        public static void EmitFailure()
        {
            DependencyService.Get<IAudioNotifications>().EmitFailure();
        }
    }
}
