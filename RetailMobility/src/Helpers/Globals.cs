using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using RetailMobility.Databases.Models;
using RetailMobility.Helpers.Network;

namespace RetailMobility.Helpers
{
    /// <summary>
    /// Static holder for the sync and discovery servers and the storage paths; it is never
    /// instantiated.
    /// </summary>
    public class Globals
    {
        /// <summary>
        /// Port to run sync server on
        /// </summary>
        private const int SYNC_SERVER_PORT = 10000;

        /// <summary>
        /// Port to use for discovery broadcast
        /// </summary>
        private const int DISCOVERY_PORT = 21568;
        private static DiscoveryServer m_sdBroadcast;
        private static SyncServer m_ssServer;

        /// <summary>
        /// Hidden constructor to stop users from constructing the class
        /// </summary>
        private Globals()
        {

        }

        /// <summary>
        /// Initializes the sync server and the discovery service
        /// </summary>
        public static async void Initialize()
        {
            //Setup the server
            m_ssServer = new SyncServer(SYNC_SERVER_PORT);

            //Setup the discovery service
            m_sdBroadcast = new DiscoveryServer(DISCOVERY_PORT);
            // The discovery service advertises this port, so it must match the port given to the
            // SyncServer above.
            m_sdBroadcast.SyncPort = SYNC_SERVER_PORT;
            // async void: exceptions after this await cannot be caught by the caller, and
            // Initialize returns before Begin runs.
            var configs = await App.Database.GetConfigs();
            foreach (DBConfig item in configs)
            {
                // Only the first CurrentStocktakeID entry is used; without one, StocktakeID is
                // left as assigned by DiscoveryServer.
                if (item.Key == "CurrentStocktakeID")
                {
                    m_sdBroadcast.StocktakeID = StringToGuid(item.Value);
                    break;
                }
            }

            // Broadcasting starts only once the stocktake ID has been set.
            m_sdBroadcast.Begin();
        }

        /// <summary>
        /// Uninitializes all of the network related modules
        /// </summary>
        public static void Uninitialize()
        {
            // Each module is disposed independently and its field cleared even if Dispose throws,
            // so a second call is a no-op.
            if (m_sdBroadcast != null)
            {
                try
                {
                    m_sdBroadcast.Dispose();
                }
                catch { }
                finally { m_sdBroadcast = null; }
            }
            
            if (m_ssServer != null)
            {
                try
                {
                    m_ssServer.Dispose();
                }
                catch { }
                finally { m_ssServer = null; }
            }
        }

        /// <summary>
        /// Instance of the core sync server
        /// </summary>
        public static SyncServer SyncServer
        {
            get { return m_ssServer; }
        }

        /// <summary>
        /// Instance of the core broadcast server
        /// </summary>
        public static DiscoveryServer Discovery
        {
            get { return m_sdBroadcast; }
        }

        /// <summary>
        /// Maximum size for a log fille
        /// </summary>
        public static int MaxLogFileSize
        {
            // 2 MiB, i.e. 2 × 1024 × 1024 bytes.
            get { return 2097152; }
        }

        /// <summary>
        /// Path to persistent storage
        /// </summary>
        public static string AppDataPath
        {
            get { return System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData); }
        }

        /// <summary>
        /// Complete path to the database file on persistent storage
        /// </summary>
        public static string DatabaseFile
        {
            get { return Path.Combine(AppDataPath, "RMDatabase.db3"); }
        }

        /// <summary>
        /// Converts a string containing a raw hex guid to a proper GUID
        /// </summary>
        /// <param name="strGuid"></param>
        /// <returns></returns>
        private static Guid StringToGuid(string strGuid)
        {
            // Reads the string two hex digits at a time, e.g. "0A1B" gives bytes 0x0A, 0x1B.
            List<byte> lstByteList = new List<byte>();

            //Convert to byte array
            for (int i = 0; i <= strGuid.Length - 1; i += 2)
            {
                lstByteList.Add(Byte.Parse(strGuid.Substring(i, 2), System.Globalization.NumberStyles.HexNumber));
            }

            // The Guid constructor needs exactly 16 bytes, so the input must be 32 hex digits; an
            // odd length makes Substring throw.
            return new Guid(lstByteList.ToArray());
        }
    }
}
