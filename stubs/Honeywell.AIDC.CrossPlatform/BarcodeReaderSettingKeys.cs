// Stand-in for the Honeywell AIDC scanner SDK (a device, not served here): the setting names
// HoneywellScanner sets.
namespace Honeywell.AIDC.CrossPlatform
{
    /// <summary>
    /// Names of the reader settings.
    /// </summary>
    public class BarcodeReaderSettingKeys
    {
        public string TriggerScanMode => "TriggerScanMode";
        public string Code128Enabled => "Code128Enabled";
        public string Code39Enabled => "Code39Enabled";
        public string Ean8Enabled => "Ean8Enabled";
        public string Ean8CheckDigitTransmitEnabled => "Ean8CheckDigitTransmitEnabled";
        public string Ean13Enabled => "Ean13Enabled";
        public string Ean13CheckDigitTransmitEnabled => "Ean13CheckDigitTransmitEnabled";
        public string UpcAEnable => "UpcAEnable";
        public string UpcACheckDigitTransmitEnabled => "UpcACheckDigitTransmitEnabled";
        public string Interleaved25Enabled => "Interleaved25Enabled";
        public string Interleaved25MaximumLength => "Interleaved25MaximumLength";
        public string RssExpandedEnabled => "RssExpandedEnabled";
        public string Postal2DMode => "Postal2DMode";
    }
}
