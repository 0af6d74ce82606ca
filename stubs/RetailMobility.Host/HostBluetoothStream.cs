// Stand-in for the Android head's BluetoothStream: the serial connection is a loopback TCP
// connection; on closing it notes how much was sent and the largest single write (a Bluetooth
// packet).
using System.Net.Sockets;
using System.Threading.Tasks;
using RetailMobility.PlatformSpecific;

namespace RetailMobility.Host
{
    public class HostBluetoothStream : IBluetoothStream
    {
        private readonly HostDevice m_hdHost;
        private readonly string m_strAddress;
        private readonly TcpClient m_tcClient;
        private readonly NetworkStream m_nsStream;
        private long m_lngSent;
        private int m_intWrites;
        private int m_intLargest;

        public HostBluetoothStream(HostDevice hdHost, string strAddress, TcpClient tcClient)
        {
            m_hdHost = hdHost;
            m_strAddress = strAddress;
            m_tcClient = tcClient;
            m_nsStream = tcClient.GetStream();
        }

        private void Count(int intLength)
        {
            m_lngSent += intLength;
            m_intWrites++;
            m_intLargest = System.Math.Max(m_intLargest, intLength);
        }

        public void Write(byte[] abytData, int intOffset, int intLength) { Count(intLength); m_nsStream.Write(abytData, intOffset, intLength); }
        public Task WriteAsync(byte[] abytData, int intOffset, int intLength) { Count(intLength); return m_nsStream.WriteAsync(abytData, intOffset, intLength); }
        public int Read(byte[] abytData, int intOffset, int intLength) { return m_nsStream.Read(abytData, intOffset, intLength); }
        public Task<int> ReadAsync(byte[] abytData, int intOffset, int intLength) { return m_nsStream.ReadAsync(abytData, intOffset, intLength); }

        public void Dispose()
        {
            m_hdHost.Log("bluetooth: " + m_strAddress + ": " + m_lngSent + " bytes sent in " + m_intWrites + " writes, largest " + m_intLargest);
            m_nsStream.Dispose();
            m_tcClient.Dispose();
        }
    }
}
