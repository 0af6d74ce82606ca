// Stand-in for the Android platform's animation ticker: signals animations every 16 ms on the
// host's UI thread.
using System;
using System.Threading;
using Xamarin.Forms.Internals;

namespace RetailMobility.Host
{
    public class HostTicker : Ticker
    {
        private readonly HostDevice m_hdHost;
        private Timer m_tTimer;

        public HostTicker(HostDevice hdHost)
        {
            m_hdHost = hdHost;
        }

        protected override void EnableTimer()
        {
            m_tTimer = new Timer(_ => m_hdHost.Post(() => SendSignals(Environment.TickCount)), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            m_tTimer?.Dispose();
            m_tTimer = null;
        }
    }
}
