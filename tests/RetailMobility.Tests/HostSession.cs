using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using RetailMobility.Host;
using Xunit;

namespace RetailMobility.Tests
{
    /// <summary>
    /// Host tests share static app state (App, Globals, fixed ports), so they run one at a time.
    /// </summary>
    [CollectionDefinition("Host", DisableParallelization = true)]
    public class HostCollection
    {
    }

    /// <summary>
    /// The host device started on a temporary data folder, driven as a user drives it.
    /// </summary>
    internal sealed class HostSession : IDisposable
    {
        public string DataFolder { get; } = Directory.CreateTempSubdirectory("rm-host-").FullName;
        public HostDevice Device { get; private set; }
        public string Screen { get; private set; }

        public HostSession()
        {
            Start();
        }

        public void Start()
        {
            Device = new HostDevice(DataFolder);
            Device.Start();
            Screen = Device.Screen();
        }

        /// <summary>
        /// Closes the app and starts it again on the same data.
        /// </summary>
        public void Restart()
        {
            Device.Dispose();
            Start();
        }

        public string Run(string strCommand)
        {
            Screen = Device.Run(strCommand);
            return Screen;
        }

        /// <summary>
        /// The number of the screen item whose line starts with the text, e.g. "button: Print".
        /// </summary>
        public int Item(string strText, int intOccurrence = 1)
        {
            var lstMatches = Regex.Matches(Screen, @"^\[(\d+)\] (.*)$", RegexOptions.Multiline)
                .Where(m => m.Groups[2].Value.StartsWith(strText)).ToList();
            Assert.True(lstMatches.Count >= intOccurrence, "no '" + strText + "' on the screen:\n" + Screen);
            return int.Parse(lstMatches[intOccurrence - 1].Groups[1].Value);
        }

        public string Tap(string strText, int intOccurrence = 1) => Run("tap " + Item(strText, intOccurrence));

        public string Type(string strText, string strValue, int intOccurrence = 1) => Run("type " + Item(strText, intOccurrence) + " " + strValue);

        /// <summary>
        /// Re-reads the screen until it holds the text (for changes a background sync makes).
        /// </summary>
        public string WaitFor(string strText, int intSeconds = 20)
        {
            DateTime dtGiveUp = DateTime.UtcNow.AddSeconds(intSeconds);
            string strSeen = string.Empty;
            while (DateTime.UtcNow < dtGiveUp)
            {
                Device.Settle(100);
                Screen = Device.Screen();
                strSeen += Screen;
                if (strSeen.Contains(strText))
                    return strSeen;
                Thread.Sleep(100);
            }
            Assert.Fail("'" + strText + "' never showed:\n" + strSeen);
            return strSeen;
        }

        public void Dispose()
        {
            Device.Dispose();
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }
    }
}
