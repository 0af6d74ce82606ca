// Stand-in for the Honeywell AIDC scanner SDK (a device, not served here): one barcode read.
using System;

namespace Honeywell.AIDC.CrossPlatform
{
    /// <summary>
    /// The data and symbology of one read.
    /// </summary>
    public class BarcodeDataArgs : EventArgs
    {
        public string Data { get; }
        public string SymbologyName { get; }

        public BarcodeDataArgs(string strData, string strSymbologyName)
        {
            Data = strData;
            SymbologyName = strSymbologyName;
        }
    }
}
