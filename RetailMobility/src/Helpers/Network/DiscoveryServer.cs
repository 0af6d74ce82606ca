using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ExtensionMethods;

namespace RetailMobility.Helpers.Network
{
    /// <summary>
    /// Answers a PC's discovery datagram on the discovery port with this device's name, ID, sync
    /// port and stocktake ID (StreamExtensions encoding: string, Guid, integer, Guid), while
    /// ListsAvailable and SyncAvailable are both true.
    /// </summary>
    public class DiscoveryServer : IDisposable
    {
        private readonly int m_intPort;
        private UdpClient m_ucClient;
        private Thread m_tListenThread;

        private bool m_blnListsAvailable = true;
        private bool m_blnSyncAvailable = true;

        /// <summary>
        /// Sync port advertised to the PC
        /// </summary>
        public int SyncPort { get; set; }

        /// <summary>
        /// Current stocktake advertised to the PC
        /// </summary>
        public Guid StocktakeID { get; set; }

        /// <summary>
        /// Cleared while the Stocktake screen loads its data
        /// </summary>
        public bool ListsAvailable
        {
            get { lock (this) { return m_blnListsAvailable; } }
            set { lock (this) { m_blnListsAvailable = value; } }
        }

        /// <summary>
        /// Cleared while a sync runs
        /// </summary>
        public bool SyncAvailable
        {
            get { lock (this) { return m_blnSyncAvailable; } }
            set { lock (this) { m_blnSyncAvailable = value; } }
        }

        public DiscoveryServer(int intPort)
        {
            m_intPort = intPort;
        }

        /// <summary>
        /// Starts answering discovery datagrams.
        /// </summary>
        public void Begin()
        {
            m_ucClient = new UdpClient(new IPEndPoint(IPAddress.Any, m_intPort));
            m_tListenThread = new Thread(ListenThreadProc) { Name = "Discovery listener thread", IsBackground = true };
            m_tListenThread.Start();
        }

        private void ListenThreadProc()
        {
            try
            {
                while (true)
                {
                    IPEndPoint ieSender = new IPEndPoint(IPAddress.Any, 0);
                    m_ucClient.Receive(ref ieSender);

                    if (!ListsAvailable || !SyncAvailable)
                        continue;

                    using (MemoryStream msReply = new MemoryStream())
                    {
                        msReply.WriteString(AppSettings.DeviceName);
                        msReply.WriteGuid(AppSettings.DeviceID);
                        msReply.WriteInteger(SyncPort);
                        msReply.WriteGuid(StocktakeID);

                        byte[] abytReply = msReply.ToArray();
                        m_ucClient.Send(abytReply, abytReply.Length, ieSender);
                    }
                }
            }
            catch (Exception e)
            {
                // Closing the client in Dispose ends the receive with an exception.
                DebugLog.WriteLine("Discovery listener stopped: " + e.Message);
            }
        }

        public void Dispose()
        {
            m_ucClient?.Close();
            m_tListenThread?.Join();
            m_ucClient = null;
            m_tListenThread = null;
        }
    }
}
