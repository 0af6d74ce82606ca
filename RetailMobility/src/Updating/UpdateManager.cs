/*
 * CheckForUpdates and UpdateUIPage each resolve IAppUpdate for themselves, but both build their
 * URLs through GetPackageUrl, so the version file and the APK come from the same base and package
 * name. The check only answers a bool. The page downloads the whole APK into memory, updating its
 * progress bar per chunk, and only then passes the bytes to DoUpdate.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using RetailMobility.Helpers;
using RetailMobility.PlatformSpecific;
using Xamarin.Forms;

namespace RetailMobility.Updating
{
    /// <summary>
    /// Updates the app from the update server at AppSettings.UpdateServerUrl. The server answers
    /// two plain HTTP GETs, for the installed package's name (IAppUpdate.GetPackageName):
    /// {UpdateServerUrl}/{package}.version, the newest version code as decimal text, and
    /// {UpdateServerUrl}/{package}.apk, that version's APK.
    /// </summary>
    public static class UpdateManager
    {
        /// <summary>
        /// Whether the server has a version code above the installed one; false when the platform
        /// cannot update, no server is set or the server cannot be asked.
        /// </summary>
        public static async Task<bool> CheckForUpdates()
        {
            // Any exception is logged and reported as "no update": a failed request, a non-success
            // status from GetStringAsync, text that is not an integer, or a failure of the
            // platform service.
            try
            {
                IAppUpdate iauUpdate = DependencyService.Get<IAppUpdate>();
                if (!iauUpdate.UpdateCapable || string.IsNullOrEmpty(AppSettings.UpdateServerUrl))
                    return false;

                using (HttpClient hcClient = new HttpClient())
                {
                    string strVersion = await hcClient.GetStringAsync(GetPackageUrl(iauUpdate, ".version"));
                    // Trim drops surrounding whitespace such as a trailing newline. For example,
                    // "42\n" against installed 41 gives true, while 42 against 42 gives false.
                    return int.Parse(strVersion.Trim()) > iauUpdate.GetPackageVersion();
                }
            }
            catch (Exception e)
            {
                DebugLog.WriteException(e);
                return false;
            }
        }

        private static string GetPackageUrl(IAppUpdate iauUpdate, string strExtension)
        {
            // TrimEnd makes a base with or without a trailing slash give the same URL. For
            // example, base "srv/" or "srv" with package "p" and ".apk" both give "srv/p.apk".
            return AppSettings.UpdateServerUrl.TrimEnd('/') + "/" + iauUpdate.GetPackageName() + strExtension;
        }

        /// <summary>
        /// Downloads the package's APK with its progress shown, then hands it to IAppUpdate.DoUpdate.
        /// </summary>
        public class UpdateUIPage : ContentPage
        {
            private readonly Label m_lblStatus = new Label { HorizontalTextAlignment = TextAlignment.Center };
            private readonly ProgressBar m_pbProgress = new ProgressBar();
            /// <summary>
            /// OnAppearing runs each time the page is shown again, so this flag keeps the download
            /// to one run per page instance. It stays set after a failure, so there is no retry on
            /// that page.
            /// </summary>
            private bool m_blnStarted;

            public UpdateUIPage()
            {
                Title = "Update";
                Content = new StackLayout
                {
                    Padding = new Thickness(10),
                    VerticalOptions = LayoutOptions.Center,
                    Children = { m_lblStatus, m_pbProgress }
                };
            }

            /// <summary>
            /// This is an async void override, so nothing awaits it. The try below catches every
            /// failure and turns it into status text instead of letting it escape.
            /// </summary>
            protected override async void OnAppearing()
            {
                base.OnAppearing();
                if (m_blnStarted)
                    return;
                m_blnStarted = true;

                try
                {
                    IAppUpdate iauUpdate = DependencyService.Get<IAppUpdate>();
                    m_lblStatus.Text = "Downloading update...";

                    byte[] abytApk;
                    // ResponseHeadersRead returns as soon as the headers arrive, so the body is
                    // read chunk by chunk below and progress can advance; the default would buffer
                    // the whole body first.
                    using (HttpClient hcClient = new HttpClient())
                    using (HttpResponseMessage hrmResponse = await hcClient.GetAsync(GetPackageUrl(iauUpdate, ".apk"), HttpCompletionOption.ResponseHeadersRead))
                    {
                        hrmResponse.EnsureSuccessStatusCode();
                        // Without a Content-Length header the length is 0, and the bar stays
                        // unchanged until it is set to 1 after the download. With a length of
                        // 4,000,000, the bar reads 0.25 after 1,000,000 bytes.
                        long lngLength = hrmResponse.Content.Headers.ContentLength ?? 0;

                        using (Stream sDownload = await hrmResponse.Content.ReadAsStreamAsync())
                        using (MemoryStream msApk = new MemoryStream())
                        {
                            byte[] abytBuffer = new byte[8192];
                            int intRead;
                            while ((intRead = await sDownload.ReadAsync(abytBuffer, 0, abytBuffer.Length)) > 0)
                            {
                                msApk.Write(abytBuffer, 0, intRead);
                                if (lngLength > 0)
                                    m_pbProgress.Progress = (double)msApk.Length / lngLength;
                            }
                            abytApk = msApk.ToArray();
                        }
                    }

                    // Needed when no length was sent, since the loop never moved the bar in that
                    // case.
                    m_pbProgress.Progress = 1;
                    m_lblStatus.Text = "Installing update...";
                    iauUpdate.DoUpdate(abytApk);
                }
                catch (Exception ex)
                {
                    // The page stays open showing the message; leaving and returning does not
                    // restart the download.
                    m_lblStatus.Text = "Update failed: " + ex.Message;
                }
            }
        }
    }
}
