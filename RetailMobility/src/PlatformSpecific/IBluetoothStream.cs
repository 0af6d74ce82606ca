using System;
using System.Threading.Tasks;

namespace RetailMobility.PlatformSpecific
{
    /// <summary>
    /// An open Bluetooth serial connection; closed by Dispose.
    /// </summary>
    public interface IBluetoothStream : IDisposable
    {
        void Write(byte[] abytData, int intOffset, int intLength);
        Task WriteAsync(byte[] abytData, int intOffset, int intLength);
        int Read(byte[] abytData, int intOffset, int intLength);
        Task<int> ReadAsync(byte[] abytData, int intOffset, int intLength);
    }
}
