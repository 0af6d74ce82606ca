/*
 * Maps one barcode to a product code as a DBBarcode row, keyed on the barcode text so each barcode
 * has one product code. FromStream refills an existing instance from a binary record.
 */
using ExtensionMethods;
using SQLite;
using System.IO;

namespace RetailMobility.Databases.Models
{
    public class DBBarcode
    {
        /// <summary>
        /// Barcode [Key]
        /// </summary>
        [PrimaryKey]
        public string Barcode { get; set; } = string.Empty;


        /// <summary>
        /// Product Code
        /// </summary>
        public string ProductCode { get; set; } = string.Empty;

        public DBBarcode()
        {

        }

        /// <summary>
        /// Constructor to create an instance from the input parameters.
        /// </summary>
        public DBBarcode(string strBarcode, string strProductCode)
        {
            Barcode = strBarcode;
            ProductCode = strProductCode;
        }

        /// <summary>
        /// Called to load the model from a binary file stream.
        /// </summary>
        /// <param name="sStream">Stream to use as input.</param>
        public void FromStream(Stream sStream)
        {
            // Reads Barcode then ProductCode, so whatever writes the record must put the two
            // strings in that order.
            Barcode = sStream.ReadString();
            ProductCode = sStream.ReadString();
        }

    }
}
