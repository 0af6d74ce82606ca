// Stand-in for the Android head's BluetoothClient: the paired devices are the lines of
// PairedDevices.txt beside the database ("address,name,port"), and connecting to a device is a
// TCP connection to that port on 127.0.0.1, whatever the service asked for.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using RetailMobility.Helpers;
using RetailMobility.Interfaces;
using RetailMobility.PlatformSpecific;

namespace RetailMobility.Host
{
    public class HostBluetoothClient : IBluetoothClient
    {
        private readonly HostDevice m_hdHost;

        public HostBluetoothClient(HostDevice hdHost)
        {
            m_hdHost = hdHost;
        }

        public static string PairedDevicesFile => Path.Combine(Globals.AppDataPath, "PairedDevices.txt");

        /// <summary>
        /// The paired devices and the loopback port each answers on.
        /// </summary>
        private static Dictionary<string, (string strName, int intPort)> ReadPairedDevices()
        {
            var dicDevices = new Dictionary<string, (string, int)>();
            if (File.Exists(PairedDevicesFile))
            {
                foreach (string strLine in File.ReadAllLines(PairedDevicesFile))
                {
                    string[] astrParts = strLine.Split(',');
                    if (astrParts.Length == 3)
                        dicDevices[astrParts[0].Trim()] = (astrParts[1].Trim(), int.Parse(astrParts[2].Trim()));
                }
            }
            return dicDevices;
        }

        public List<BluetoothDevice> GetPairedDevices()
        {
            var lstDevices = new List<BluetoothDevice>();
            foreach (var kvpDevice in ReadPairedDevices())
                lstDevices.Add(new BluetoothDevice(kvpDevice.Key, kvpDevice.Value.strName));
            return lstDevices;
        }

        public async Task<IBluetoothStream> ConnectToDevice(string strDeviceAddress, Guid gServiceIdentifier)
        {
            if (!ReadPairedDevices().TryGetValue(strDeviceAddress ?? string.Empty, out var tplDevice))
                throw new IOException("No Bluetooth device was found at address \"" + strDeviceAddress + "\".");

            var tcClient = new TcpClient();
            try
            {
                await tcClient.ConnectAsync("127.0.0.1", tplDevice.intPort);
            }
            catch (SocketException e)
            {
                tcClient.Dispose();
                throw new IOException("Bluetooth connection to \"" + strDeviceAddress + "\" failed: " + e.Message, e);
            }
            return new HostBluetoothStream(m_hdHost, strDeviceAddress, tcClient);
        }
    }
}
