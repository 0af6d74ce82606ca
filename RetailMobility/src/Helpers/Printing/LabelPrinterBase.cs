using RetailMobility.Interfaces;
using SkiaSharp;
using System;
using System.Text;
using System.Threading.Tasks;

namespace RetailMobility.Helpers.Printing
{
    /// <summary>
    /// Base class that facilitates the low-level
    /// operations involving printer communication, font loading, and bitmap decoding.
    /// </summary>
    abstract class LabelPrinterBase
    {
        /// <summary>
        /// The stream to send data to the printer.
        /// </summary>
        private BluetoothStream m_bsStream;

        /// <summary>
        /// UTF-8 without BOM, so command text starts without the three BOM bytes.
        /// </summary>
        protected Encoding Encoding;

        /// <summary>
        /// Checks the printer stream and opens it if necessary.
        /// </summary>
        public async Task OpenAsync()
        {
            if (m_bsStream == null)
                SetOutputStream(await BluetoothStream.Connect(AppSettings.LabelPrinterMac, SerialPortService));
        }

        /// <summary>
        /// Flushes and closes the printer connection; it is closed even when the flush fails.
        /// </summary>
        public async Task CloseAsync()
        {
            if (m_bsStream != null)
            {
                try { await m_bsStream.FlushAsync(); }
                finally
                {
                    m_bsStream.Dispose();
                    m_bsStream = null;
                }
            }
        }

        /// <summary>
        /// Starts a new label data stream.
        /// </summary>
        public abstract Task BeginLabelAsync();

        /// <summary>
        /// Draws a bitmap of the printer's chosen format at the given location on the label
        /// </summary>
        /// <param name="bBitmap">Bitmap to draw from</param>
        /// <param name="intX">X offset in dots</param>
        /// <param name="intY">Y offset in dots</param>
        public abstract Task DrawBitmapAsync(SKBitmap bBitmap, int intX, int intY);

        public abstract Task EndLabelAsync();

        public LabelPrinterBase()
        {
            Encoding = new UTF8Encoding(false);
        }

        /// <summary>
        /// Bluetooth serial port profile, the service label printers answer on.
        /// </summary>
        private static readonly Guid SerialPortService = Guid.Parse("00001101-0000-1000-8000-00805F9B34FB");

        /// <summary>
        /// Sets the Bluetooth stream output
        /// </summary>
        /// <param name="bsStream">Output stream</param>
        protected void SetOutputStream(BluetoothStream bsStream)
        {
            m_bsStream = bsStream;
        }

        /// <summary>
        /// Writes a command line to the printer
        /// </summary>
        /// <param name="strLine">Line to write</param>
        protected async Task WriteLineAsync(string strLine)
        {
            // Printer commands end in CRLF.
            await WriteAsync(Encoding.GetBytes(strLine + "\r\n"));
        }


        /// <summary>
        /// Writes multiple binary payloads to the printer sequentionally
        /// </summary>
        /// <param name="aabytData">Params array of binary payloads</param>
        protected async Task WriteAsync(params byte[][] aabytData)
        {
            foreach (var abytData in aabytData)
            {
                // Payloads are sent in argument order, each finishing before the next starts.
                await WriteAsync(abytData);
            }
        }

        /// <summary>
        /// Writes a single binary payload to the printer
        /// </summary>
        /// <param name="abytData">Payload to send</param>
        protected async Task WriteAsync(byte[] abytData)
        {
            // Read before the branch; a size of 0 or less with limiting on would loop forever,
            // since intLength would never advance the offset.
            int intMaxPacketSize = AppSettings.MaxPacketSize;

            if (AppSettings.LimitPacketSize == true)
            {
                //Packet limit in effect, break up output into chunks of the maximum packet size
                int intOffset = 0;
                // Each chunk is flushed before the next, e.g. 500 bytes with a 200 limit go out as
                // 200, 200, 100.
                while (intOffset < abytData.Length)
                {
                    int intLength = ((abytData.Length - intOffset) > intMaxPacketSize ? intMaxPacketSize : abytData.Length - intOffset);
                    await m_bsStream.WriteAsync(abytData, intOffset, intLength);
                    await m_bsStream.FlushAsync();
                    intOffset += intLength;
                }
            }
            else
            {
                //Write Data unmodified, e.g. for ethernet, etc.
                await m_bsStream.WriteAsync(abytData, 0, abytData.Length);
            }
        }
    }
}
