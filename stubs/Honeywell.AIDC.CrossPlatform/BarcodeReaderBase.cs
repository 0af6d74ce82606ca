// Stand-in for the Honeywell AIDC scanner SDK (a device, not served here): the result type of a
// reader call, as HoneywellScanner reads it.
namespace Honeywell.AIDC.CrossPlatform
{
    /// <summary>
    /// Base of the barcode reader: holds the result type its calls answer with.
    /// </summary>
    public abstract class BarcodeReaderBase
    {
        /// <summary>
        /// Outcome of a reader call: a code and a message.
        /// </summary>
        public class Result
        {
            public enum Codes
            {
                SUCCESS,
                READER_ALREADY_OPENED,
                READER_NOT_OPENED,
                READER_IN_USE
            }

            public Codes Code { get; }
            public string Message { get; }

            public Result(Codes cCode, string strMessage)
            {
                Code = cCode;
                Message = strMessage;
            }
        }
    }
}
