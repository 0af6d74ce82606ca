using System;
using System.Text;
using System.IO;

namespace RetailMobility.Helpers
{
    /// <summary>
    /// Packs bits MSB-first into bytes; a partial trailing byte is held back until Align or the
    /// eighth bit completes it.
    /// </summary>
    internal class BitBuffer : IDisposable
    {
        /// <summary>
        /// OR value for bit stuffing
        /// </summary>
        private byte m_bytOutOrValue = 0x80;

        /// <summary>
        /// Current byte being stuffed
        /// </summary>
        private byte m_bytOutByte;

        /// <summary>
        /// Output Array
        /// </summary>
        private MemoryStream m_msBuffer;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public BitBuffer()
        {
            m_msBuffer = new MemoryStream();
        }

        /// <summary>
        /// Pushes a single bit to the byte array
        /// </summary>
        /// <param name="blnBit">The bit to push</param>
        public void PushBit(bool blnBit)
        {
            // The mask walks 0x80, 0x40 … 0x01, so the first pushed bit lands in the high bit of
            // each byte.
            if (blnBit) m_bytOutByte |= m_bytOutOrValue;
            m_bytOutOrValue = (byte)(m_bytOutOrValue >> 1);
            // After eight pushes the mask shifts out to zero, which marks a full byte ready to
            // write.
            if (m_bytOutOrValue == 0)
            {
                m_msBuffer.WriteByte(m_bytOutByte);
                m_bytOutByte = 0;
                m_bytOutOrValue = 0x80;
            }
        }

        /// <summary>
        /// Aligns the buffer to the nearest byte
        /// by pushing the necessary amount of bits onto the array
        /// </summary>
        public void Align()
        {
            // A mask below 0x80 means at least one bit is pending; zero bits pending writes
            // nothing, so calling Align twice is harmless.
            if (m_bytOutOrValue < 0x80)
            {
                m_msBuffer.WriteByte(m_bytOutByte);
                m_bytOutByte = 0;
                m_bytOutOrValue = 0x80;

            }
        }

        /// <summary>
        /// Gets the current byte array
        /// </summary>
        public byte[] GetBytes(bool reverse = false)
        {
            // Only whole bytes are returned; bits still pending since the last byte boundary are
            // left out unless Align was called first.
            byte[] array = m_msBuffer.ToArray();
            // Reversing swaps byte order only, not the bit order inside each byte.
            if (reverse) Array.Reverse(array);
            return array;
        }

        /// <summary>
        /// Gets the current byte array represented as a Hex String
        /// </summary>
        public string GetHexString()
        {
            StringBuilder sbBuilder = new StringBuilder();
            byte[] abytOut = m_msBuffer.ToArray();

            for (int i = 0; i < abytOut.Length; i++)
            {
                // Two uppercase hex digits per byte, e.g. bytes 0x0A,0xFF give "0AFF".
                sbBuilder.Append(abytOut[i].ToString("X2"));
            }
            return sbBuilder.ToString();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!m_blnDisposed)
            {
                if (disposing)
                {
                    m_msBuffer.Dispose();
                    m_msBuffer = null;
                }

                m_blnDisposed = true;
            }
        }

        private bool m_blnDisposed;

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }
    }
}
