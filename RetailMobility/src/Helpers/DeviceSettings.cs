using System.Xml.Serialization;
using System.IO;
using RetailMobility.Helpers.Printing;
using Valtatia.RetailMobility.LabelLayout;

namespace RetailMobility.Helpers
{
    /// <summary>
    /// XmlSerializer maps each public field to an element under &lt;Settings&gt;; renaming a field
    /// changes the stored XML and older saved settings will no longer fill it.
    /// </summary>
    [XmlRoot("Settings")]
    public class DeviceSettings
    {
        public string DeviceName;
        /// <summary>
        /// Resolution of the target printer in the X axis
        /// </summary>
        public int LabelPrinterDpiX;
        /// <summary>
        /// Resolution of the target printer in the Y axis
        /// </summary>
        public int LabelPrinterDpiY;
        /// <summary>
        /// The width of the label in dots
        /// </summary>
        public int LabelWidthDots;
        /// <summary>
        /// The height of the label in dots
        /// </summary>
        public int LabelHeightDots;
        /// <summary>
        /// Units are not set by this class.
        /// </summary>
        public int LabelTearOffDistance;
        public int LabelBlackMarkOffset;
        /// <summary>
        /// Sets the wire protocol to use for the label printer
        /// </summary>
        public PrinterLanguageEnum LabelPrinterLanguage;
        /// <summary>
        /// The MAC address of the Bluetooth Label Printer
        /// </summary>
        public string LabelPrinterMac;
        /// <summary>
        /// Font size of the price itself
        /// </summary>
        public float LabelPriceFontSize;
        /// <summary>
        /// Number of digits for the dollar value
        /// </summary>
        public int LabelPriceDollarDigits;
        /// <summary>
        /// Font size of the label item's description (and Promo tag)
        /// </summary>
        public float LabelDescriptionFontSize;
        /// <summary>
        /// Font size of the label barcode digits
        /// </summary>
        public float LabelCodeFontSize;
        /// <summary>
        /// Print darkness of the label printer
        /// </summary>
        public int LabelPrinterTone;
        /// <summary>
        /// Print speed of the label printer
        /// </summary>
        public int LabelPrinterSpeed;
        /// <summary>
        /// Max width of the label item's description field
        /// </summary>
        public int LabelDescriptionWidth;
        public int LabelBarcodeSize;
        public int LabelBarcodeMargin;
        /// <summary>
        /// Overrides dynamic layout selection, making it fixed at compile time.
        /// </summary>
        public LayoutSelectionEnum LabelLayoutSelection;

        /// <summary>
        /// Serializes an instance of the settings class to an XML string
        /// </summary>
        /// <returns>The serialized output</returns>
        public string Serialize()
        {
            XmlSerializer xsSerializer = new XmlSerializer(typeof(DeviceSettings));
            //Remove unneeded namespaces from XML declaration
            XmlSerializerNamespaces xsnNamespaces = new XmlSerializerNamespaces();
            // An empty prefix/namespace pair stops the serializer writing the xsi and xsd
            // namespace attributes on the root.
            xsnNamespaces.Add("", "");

            using (StringWriter swWriter = new StringWriter())
            {
                // No XML declaration and indented output, so the result is a bare element tree.
                using (System.Xml.XmlWriter xwWriter = System.Xml.XmlWriter.Create(swWriter, new System.Xml.XmlWriterSettings
                {
                    OmitXmlDeclaration = true,
                    Indent = true
                }))
                {
                    xsSerializer.Serialize(xwWriter, this, xsnNamespaces);
                }
                // Read after the XmlWriter is disposed so all buffered output has been flushed
                // into the StringWriter.
                return swWriter.GetStringBuilder().ToString();
            }
        }

        /// <summary>
        /// Deserializes a string into a settings object
        /// </summary>
        /// <param name="strSettings">serialized settings</param>
        /// <returns>deserialized settings object</returns>
        public static DeviceSettings Deserialize(string strSettings)
        {
            // Elements missing from the XML keep the field defaults (0, null, first enum value);
            // malformed XML throws InvalidOperationException.
            XmlSerializer xsSerializer = new XmlSerializer(typeof(DeviceSettings));
            using (StringReader sReader = new StringReader(strSettings))
            {
                return (DeviceSettings)xsSerializer.Deserialize(sReader);
            }
        }
    }
}
