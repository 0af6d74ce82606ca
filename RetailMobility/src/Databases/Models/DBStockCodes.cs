/*
 * Stores one code string against an item ID, keyed on CodeID; ItemID is not unique, so one item
 * can have several codes. Import and Export handle the three fields in the same order, CodeID,
 * ItemID, Code, so a record written by Export reads back through Import.
 */
using ExtensionMethods;
using SQLite;
using System.IO;

namespace RetailMobility.Databases.Models
{
    public class DBStockCodes
    {
        /// <summary>
        /// Code ID {Key}
        /// </summary>
        [PrimaryKey]
        public int CodeID { get; set; }

        /// <summary>
        /// Item of this code
        /// </summary>
        public int ItemID{ get; set; }

        /// <summary>
        /// Code
        /// </summary>
        public string Code { get; set; } = string.Empty;

        public DBStockCodes()
        {

        }

        /// <summary>
        /// Constructor to create an instance from the input parameters.
        /// </summary>
        public DBStockCodes(int intCodeID, int intItemID, string strCode)
        {
            CodeID = intCodeID;
            ItemID = intItemID;
            Code = strCode;
        }

        /// <summary>
        /// Called to import from a binary file stream.
        /// </summary>
        /// <param name="sStream">Stream to use as input.</param>
        public void Import(Stream sStream)
        {
            // Overwrites all three properties; the stream must be positioned at the start of a
            // record.
            CodeID = sStream.ReadInteger();
            ItemID = sStream.ReadInteger();
            Code = sStream.ReadString();
        }

        /// <summary>
        ///  Called to export to a binary file stream.
        /// </summary>
        /// <param name="sStream">Stream to used as input.</param>
        public void Export(Stream sStream)
        {
            // The field order must match Import exactly, or the values are read back into the
            // wrong properties.
            sStream.WriteInteger(CodeID);
            sStream.WriteInteger(ItemID);
            sStream.WriteString(Code);
        }


    }
}
