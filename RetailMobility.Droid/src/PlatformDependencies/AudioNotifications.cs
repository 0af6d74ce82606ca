/*
 * Android side of the success and failure sounds: both MediaPlayers are loaded from app assets and
 * prepared once, at construction, so each Emit call only starts playback.
 */
using Android.Content.Res;
using Android.Media;

namespace RetailMobility.Droid.PlatformDependencies
{
    class AudioNotifications : RetailMobility.PlatformSpecific.IAudioNotifications
    {
        private MediaPlayer m_mpSuccess;
        private MediaPlayer m_mpFailure;

        public AudioNotifications()
        {
            m_mpSuccess = new MediaPlayer();
            // Reset puts the new player in the idle state that SetDataSource needs.
            m_mpSuccess.Reset();
            AssetFileDescriptor afdSuccess = Android.App.Application.Context.Assets.OpenFd("Success.wav");
            m_mpSuccess.SetDataSource(afdSuccess);
            afdSuccess.Close();
            // Prepare is synchronous, so the constructor blocks until this sound is ready to
            // start.
            m_mpSuccess.Prepare();

            m_mpFailure = new MediaPlayer();
            m_mpFailure.Reset();
            AssetFileDescriptor afdFailure = Android.App.Application.Context.Assets.OpenFd("Failure.wav");
            m_mpFailure.SetDataSource(afdFailure);
            afdFailure.Close();
            m_mpFailure.Prepare();
        }

        public void EmitSuccess()
        {
            m_mpSuccess.Start();
        }

        public void EmitFailure()
        {
            m_mpFailure.Start();
        }
    }
}
