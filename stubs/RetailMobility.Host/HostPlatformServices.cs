// Stand-in for the Xamarin.Forms Android platform services: the main thread, timers, named sizes
// and the rest of what Xamarin.Forms asks of a platform, on the host's UI thread.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace RetailMobility.Host
{
    /// <summary>
    /// Platform services of the host device.
    /// </summary>
    public class HostPlatformServices : IPlatformServices
    {
        private readonly HostDevice m_hdHost;

        public HostPlatformServices(HostDevice hdHost)
        {
            m_hdHost = hdHost;
        }

        public bool IsInvokeRequired => !m_hdHost.IsUiThread;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action actAction)
        {
            m_hdHost.Post(actAction);
        }

        public Ticker CreateTicker()
        {
            return new HostTicker(m_hdHost);
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string strInput)
        {
            using (MD5 md5Hash = MD5.Create())
                return BitConverter.ToString(md5Hash.ComputeHash(Encoding.UTF8.GetBytes(strInput))).Replace("-", string.Empty);
        }

        public string GetMD5Hash(string strInput)
        {
            return GetHash(strInput);
        }

        public double GetNamedSize(NamedSize nsSize, Type tTarget, bool blnUseOldSizes)
        {
            switch (nsSize)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 20;
                default: return 14;
            }
        }

        public Color GetNamedColor(string strName)
        {
            return Color.Default;
        }

        public async Task<Stream> GetStreamAsync(Uri uUri, CancellationToken ctToken)
        {
            using (HttpClient hcClient = new HttpClient())
                return new MemoryStream(await hcClient.GetByteArrayAsync(uUri));
        }

        /// <summary>
        /// Throws here, while the Android platform services hand out the app's isolated storage, so
        /// Xamarin.Forms code that needs that store fails on the host.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            throw new NotSupportedException("No isolated storage on the host");
        }

        /// <summary>
        /// Only logs the URI, where Android starts an activity to open it.
        /// </summary>
        public void OpenUriAction(Uri uUri)
        {
            m_hdHost.Log("open: " + uUri);
        }

        /// <summary>
        /// Runs the callback on the UI thread every interval while it answers true.
        /// </summary>
        public void StartTimer(TimeSpan tsInterval, Func<bool> funCallback)
        {
            Timer tTimer = null;
            tTimer = new Timer(_ => m_hdHost.Post(() =>
            {
                if (!funCallback())
                    tTimer.Dispose();
            }), null, tsInterval, tsInterval);
        }

        public void QuitApplication()
        {
            m_hdHost.Quit();
        }

        /// <summary>
        /// Gives a fixed 100 by 20 size whatever the view and constraints, where Android measures
        /// the native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement veView, double dblWidthConstraint, double dblHeightConstraint)
        {
            return new SizeRequest(new Size(100, 20));
        }
    }
}
