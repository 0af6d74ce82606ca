/*
 * Wraps the platform's IBluetoothStream in a System.IO.Stream so code written against Stream can
 * talk to a paired device. The static methods resolve IBluetoothClient on each call, and Connect
 * is the only way to get an instance. Every read and write passes straight through to the wrapped
 * connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using RetailMobility.PlatformSpecific;
using Xamarin.Forms;

namespace RetailMobility.Interfaces
{
    /// <summary>
    /// A Stream over a Bluetooth serial connection, reaching the device through DependencyService's
    /// IBluetoothClient.
    /// </summary>
    public class BluetoothStream : Stream
    {
        /// <summary>
        /// Owned by this stream and disposed with it; null after Dispose.
        /// </summary>
        private IBluetoothStream m_ibsStream;

        /// <summary>
        /// Private so that each instance comes from Connect, after the platform connection has been
        /// made.
        /// </summary>
        private BluetoothStream(IBluetoothStream ibsStream)
        {
            m_ibsStream = ibsStream;
        }

        /// <summary>
        /// The devices paired with this one.
        /// </summary>
        public static List<BluetoothDevice> GetPairedDevices()
        {
            return DependencyService.Get<IBluetoothClient>().GetPairedDevices();
        }

        /// <summary>
        /// Connects to a service of the device at the address.
        /// </summary>
        public static async Task<BluetoothStream> Connect(string strDeviceAddress, Guid gServiceIdentifier)
        {
            return new BluetoothStream(await DependencyService.Get<IBluetoothClient>().ConnectToDevice(strDeviceAddress, gServiceIdentifier));
        }

        /// <summary>
        /// Not seekable: Length, Position, Seek and SetLength all throw NotSupportedException, so
        /// callers must not rely on them.
        /// </summary>
        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public override int Read(byte[] abytBuffer, int intOffset, int intCount)
        {
            // Returns however many bytes the platform stream gives, which callers must treat as
            // possibly fewer than asked.
            return m_ibsStream.Read(abytBuffer, intOffset, intCount);
        }

        public override Task<int> ReadAsync(byte[] abytBuffer, int intOffset, int intCount, CancellationToken ctToken)
        {
            return m_ibsStream.ReadAsync(abytBuffer, intOffset, intCount);
        }

        public override void Write(byte[] abytBuffer, int intOffset, int intCount)
        {
            m_ibsStream.Write(abytBuffer, intOffset, intCount);
        }

        public override Task WriteAsync(byte[] abytBuffer, int intOffset, int intCount, CancellationToken ctToken)
        {
            return m_ibsStream.WriteAsync(abytBuffer, intOffset, intCount);
        }

        /// <summary>
        /// Every write goes straight to the connection, so there is nothing to flush.
        /// </summary>
        public override void Flush()
        {
        }

        public override long Seek(long lngOffset, SeekOrigin soOrigin) => throw new NotSupportedException();
        public override void SetLength(long lngValue) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            // Only a managed dispose releases the connection; clearing the field makes a repeated
            // Dispose skip it.
            if (disposing && m_ibsStream != null)
            {
                m_ibsStream.Dispose();
                m_ibsStream = null;
            }

            // The base Stream still runs its own cleanup.
            base.Dispose(disposing);
        }
    }
}
