/*
 * Connects to paired Bluetooth devices over RFCOMM and exposes the connection as a byte stream.
 * BluetoothClient gets the adapter through the static Activity's Bluetooth service, lists bonded
 * devices, and in ConnectToDevice looks up a device by address. It then hands that device to a
 * BluetoothStream, which opens an insecure RFCOMM socket for the requested service UUID. Once
 * Connect has finished, reads and writes go straight to the socket's streams. The ReadBytes
 * methods loop until an exact count has arrived. Dispose closes the socket and releases the
 * device.
 */
using Android.App;
using Android.Bluetooth;
using Android.Content;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace RetailMobility.Droid.PlatformDependencies
{
    public class BluetoothClient : RetailMobility.PlatformSpecific.IBluetoothClient
    {
        public static Activity Activity;

        /// <summary>
        /// A null Activity, a missing manager or adapter, and a disabled adapter all end in an
        /// IOException. This gives every public entry point one exception type for "Bluetooth
        /// unavailable".
        /// </summary>
        private static BluetoothAdapter GetAdapter()
        {
            BluetoothManager bmManager;
            BluetoothAdapter baAdapter;

            bmManager = Activity?.GetSystemService(Context.BluetoothService) as BluetoothManager;
            if (bmManager?.Adapter == null)
                throw new IOException("No Bluetooth adapter found.");
            baAdapter = bmManager.Adapter;
            if (!baAdapter.IsEnabled)
                throw new IOException("Bluetooth is not enabled.");

            return baAdapter;
        }

        private static BluetoothDevice GetDeviceByAddress(string strDeviceAddress)
        {
            BluetoothAdapter baAdapter;
            BluetoothDevice bdDevice = null;

            baAdapter = GetAdapter();
            // Bonded devices are searched first. Any other address falls back to GetRemoteDevice,
            // so a device that is not paired can still be tried.
            foreach (BluetoothDevice bdCurrentDevice in baAdapter.BondedDevices)
            {
                if (bdCurrentDevice.Address == strDeviceAddress)
                {
                    bdDevice = bdCurrentDevice;
                    break;
                }
            }
            if (bdDevice == null)
                bdDevice = baAdapter.GetRemoteDevice(strDeviceAddress);
            if (bdDevice == null)
                throw new IOException("No Bluetooth device was not found at address \"" + strDeviceAddress + "\".");

            return bdDevice;
        }

        public List<RetailMobility.Interfaces.BluetoothDevice> GetPairedDevices()
        {
            BluetoothAdapter baAdapter;
            List<RetailMobility.Interfaces.BluetoothDevice> lstDevices = new List<Interfaces.BluetoothDevice>();

            baAdapter = GetAdapter();
            // Returns an empty list when nothing is paired. Only each device's address and name
            // are copied into the shared type.
            foreach (BluetoothDevice bdCurrentDevice in baAdapter.BondedDevices)
            {
                lstDevices.Add(new Interfaces.BluetoothDevice(bdCurrentDevice.Address, bdCurrentDevice.Name));
            }

            return lstDevices;
        }

        public async Task<RetailMobility.PlatformSpecific.IBluetoothStream> ConnectToDevice(string strDeviceAddress, Guid gServiceIdentifier)
        {
            // If the adapter is unavailable, this throws before any stream is created, so there is
            // nothing to dispose.
            BluetoothDevice bdDevice = GetDeviceByAddress(strDeviceAddress);
            BluetoothStream bspSerial = new BluetoothStream(bdDevice);

            try { await bspSerial.Connect(gServiceIdentifier); }
            catch
            {
                // A failed connect closes the socket it created.
                bspSerial.Dispose();
                throw;
            }

            return bspSerial;
        }
    }

    public class BluetoothStream : RetailMobility.PlatformSpecific.IBluetoothStream, IDisposable
    {
        private BluetoothDevice m_bdDevice;
        private BluetoothSocket m_bsSocket;
        private Stream m_sInput, m_sOutput;

        /// <summary>
        /// Used for outgoing connections. The input and output streams stay null until Connect
        /// completes, so reading or writing earlier fails.
        /// </summary>
        public BluetoothStream(BluetoothDevice bdDevice)
        {
            m_bdDevice = bdDevice;
        }

        /// <summary>
        /// Wraps a socket that is already connected. No device is stored, so Dispose only closes
        /// the socket.
        /// </summary>
        public BluetoothStream(BluetoothSocket bsSocket)
        {
            m_bsSocket = bsSocket;
            m_sInput = m_bsSocket.InputStream;
            m_sOutput = m_bsSocket.OutputStream;
        }

        public async Task Connect(Guid gServiceIdentifier)
        {
            // The Guid's hyphenated string form is the text that Java's UUID.FromString parses. An
            // insecure socket does not require an authenticated link key with the remote device.
            m_bsSocket = m_bdDevice.CreateInsecureRfcommSocketToServiceRecord(Java.Util.UUID.FromString(gServiceIdentifier.ToString()));
            await m_bsSocket.ConnectAsync();
            m_sInput = m_bsSocket.InputStream;
            m_sOutput = m_bsSocket.OutputStream;
        }

        /// <summary>
        /// Writes pass straight through to the socket's output stream, with no buffering or locking
        /// at this level.
        /// </summary>
        public void Write(byte[] abytData) { m_sOutput.Write(abytData, 0, abytData.Length); }
        public void Write(byte[] abytData, int intOffset, int intLength) { m_sOutput.Write(abytData, intOffset, intLength); }

        public async Task WriteAsync(byte[] abytData) { await m_sOutput.WriteAsync(abytData, 0, abytData.Length); }
        public async Task WriteAsync(byte[] abytData, System.Threading.CancellationToken ctCancellationToken) { await m_sOutput.WriteAsync(abytData, 0, abytData.Length, ctCancellationToken); }

        public async Task WriteAsync(byte[] abytData, int intOffset, int intLength) { await m_sOutput.WriteAsync(abytData, intOffset, intLength); }
        public async Task WriteAsync(byte[] abytData, int intOffset, int intLength, System.Threading.CancellationToken ctCancellationToken) { await m_sOutput.WriteAsync(abytData, intOffset, intLength, ctCancellationToken); }

        /// <summary>
        /// A single read may return fewer bytes than requested. Use the ReadBytes methods when an
        /// exact count is needed.
        /// </summary>
        public int Read(byte[] abytData, int intOffset, int intLength) { return m_sInput.Read(abytData, intOffset, intLength); }
        public async Task<int> ReadAsync(byte[] abytData, int intOffset, int intLength) { return await m_sInput.ReadAsync(abytData, intOffset, intLength); }
        public async Task<int> ReadAsync(byte[] abytData, int intOffset, int intLength, System.Threading.CancellationToken ctCancellationToken) { return await m_sInput.ReadAsync(abytData, intOffset, intLength, ctCancellationToken); }

        /// <summary>
        /// Loops until intCount bytes are filled. For example, with intCount 10 and reads of 4 then
        /// 6 bytes, the offset goes 4 then 10 and the loop ends. A zero-byte read means the stream
        /// ended, so the method throws instead of spinning. A count of 0 returns an empty array
        /// without reading.
        /// </summary>
        public byte[] ReadBytes(int intCount)
        {
            byte[] abytBuffer = new byte[intCount];
            int intOffset = 0;
            while (intOffset < abytBuffer.Length)
            {
                int intRead = m_sInput.Read(abytBuffer, intOffset, abytBuffer.Length - intOffset);
                intOffset += intRead;
                if(intRead == 0)
                    throw new IOException("Bluetooth unexpectedly disconnected.");
            }

            return abytBuffer;
        }
        /// <summary>
        /// Same loop as ReadBytes, but each read is awaited.
        /// </summary>
        public async Task<byte[]> ReadBytesAsync(int intCount)
        {
            byte[] abytBuffer = new byte[intCount];
            int intOffset = 0;
            while (intOffset < abytBuffer.Length)
            {
                int intRead = await m_sInput.ReadAsync(abytBuffer, intOffset, abytBuffer.Length - intOffset);
                intOffset += intRead;
                if (intRead == 0)
                    throw new IOException("Bluetooth unexpectedly disconnected.");
            }

            return abytBuffer;
        }
        /// <summary>
        /// The token is passed to every read. If a read is cancelled, it throws and any bytes
        /// already received are discarded.
        /// </summary>
        public async Task<byte[]> ReadBytesAsync(int intCount, System.Threading.CancellationToken ctCancellationToken)
        {
            byte[] abytBuffer = new byte[intCount];
            int intOffset = 0;
            while (intOffset < abytBuffer.Length)
            {
                int intRead = await m_sInput.ReadAsync(abytBuffer, intOffset, abytBuffer.Length - intOffset, ctCancellationToken);
                intOffset += intRead;
                if (intRead == 0)
                    throw new IOException("Bluetooth unexpectedly disconnected.");
            }

            return abytBuffer;
        }

        /// <summary>
        /// There is no finalizer, so a call with disposing false does nothing. The fields are set
        /// to null, so a second Dispose does nothing.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if(disposing)
            {
                if(m_bsSocket != null)
                {
                    m_bsSocket.Close();
                    m_bsSocket.Dispose();
                    m_bsSocket = null;
                }
                if (m_bdDevice != null)
                {
                    m_bdDevice.Dispose();
                    m_bdDevice = null;
                }
            }
        }
        /// <summary>
        /// Releases the socket and device right away; there is no finalizer to fall back on.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
    }
}
