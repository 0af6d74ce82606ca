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
            m_mpSuccess.Reset();
            m_mpSuccess.SetDataSource(Android.App.Application.Context.Assets.OpenFd("Success.wav"));
            m_mpSuccess.Prepare();

            m_mpFailure = new MediaPlayer();
            m_mpFailure.Reset();
            m_mpFailure.SetDataSource(Android.App.Application.Context.Assets.OpenFd("Failure.wav"));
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
