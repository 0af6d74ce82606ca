// Stand-in for the Honeywell AIDC scanner SDK (a device, not served here): the setting values
// HoneywellScanner sets.
namespace Honeywell.AIDC.CrossPlatform
{
    /// <summary>
    /// Named values of the reader settings.
    /// </summary>
    public class BarcodeReaderSettingValues
    {
        public string TriggerScanMode_OneShot => "OneShot";
        public string Postal2DMode_Usps => "Usps";
    }
}
