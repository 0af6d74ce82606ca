// Stand-in for the Android head's BluetoothStream: the serial connection is a loopback TCP
// connection.
using System.Net.Sockets;
using System.Threading.Tasks;
using RetailMobility.PlatformSpecific;

namespace RetailMobility.Host
{
    public class HostBluetoothStream : IBluetoothStream
    {
        private readonly TcpClient m_tcClient;
        private readonly NetworkStream m_nsStream;

        public HostBluetoothStream(TcpClient tcClient)
        {
            m_tcClient = tcClient;
            m_nsStream = tcClient.GetStream();
        }

        public void Write(byte[] abytData, int intOffset, int intLength) { m_nsStream.Write(abytData, intOffset, intLength); }
        public Task WriteAsync(byte[] abytData, int intOffset, int intLength) { return m_nsStream.WriteAsync(abytData, intOffset, intLength); }
        public int Read(byte[] abytData, int intOffset, int intLength) { return m_nsStream.Read(abytData, intOffset, intLength); }
        public Task<int> ReadAsync(byte[] abytData, int intOffset, int intLength) { return m_nsStream.ReadAsync(abytData, intOffset, intLength); }

        public void Dispose()
        {
            m_nsStream.Dispose();
            m_tcClient.Dispose();
        }
    }
}
