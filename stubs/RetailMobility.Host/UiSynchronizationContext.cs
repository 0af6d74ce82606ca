// Stand-in for the Android main looper: the synchronization context of the host's UI thread, so
// every await in the page models and HoneywellScanner comes back to that thread.
using System.Threading;

namespace RetailMobility.Host
{
    /// <summary>
    /// Posts work onto the host's UI thread.
    /// </summary>
    public class UiSynchronizationContext : SynchronizationContext
    {
        private readonly HostDevice m_hdHost;

        public UiSynchronizationContext(HostDevice hdHost)
        {
            m_hdHost = hdHost;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            m_hdHost.Post(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            m_hdHost.Invoke(() => d(state));
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }
}
