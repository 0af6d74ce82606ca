/*
 * Describes one stock item keyed on ItemID, with its code, description, price and promotion flag.
 * Import and Export use the same field order, ItemID, Code, Description, Price, IsPromotion, so
 * each is the inverse of the other. RMDatabase stores rows and replaces them by ItemID.
 */
using ExtensionMethods;
using SQLite;
using System.IO;

namespace RetailMobility.Databases.Models
{
    public class DBStockItems
    {
        /// <summary>
        /// Item ID
        /// </summary>
        [PrimaryKey]
        public int ItemID { get; set; }


        /// <summary>
        /// Code
        /// </summary>
        public string Code { get; set; } = string.Empty;


        /// <summary>
        /// Description
        /// </summary>
        public string Description { get; set; } = string.Empty;


        /// <summary>
        /// Price
        /// </summary>
        public decimal Price { get; set; }

        /// <summary>
        /// Is Promotion
        /// </summary>
        public bool IsPromotion { get; set; }

        public DBStockItems()
        {

        }

        /// <summary>
        /// Constructor to create an instance from the input parameters.
        /// </summary>
        public DBStockItems(int intItemID, string strCode, string strDescription, decimal decPrice, bool blnIsPromotion)
        {
            ItemID = intItemID;
            Code = strCode;
            Description = strDescription;
            Price = decPrice;
            IsPromotion = blnIsPromotion;
        }

        /// <summary>
        /// Called to import from a binary file stream.
        /// </summary>
        /// <param name="sStream">Stream to use as input.</param>
        public void Import(Stream sStream)
        {
            // Reads an int, two strings, a decimal and a bool in that order, replacing every
            // property of the instance.
            ItemID = sStream.ReadInteger();
            Code = sStream.ReadString();
            Description = sStream.ReadString();
            Price = sStream.ReadDecimal();
            IsPromotion = sStream.ReadBoolean();
        }

        /// <summary>
        ///  Called to export to a binary file stream.
        /// </summary>
        /// <param name="sStream">Stream to used as input.</param>
        public void Export(Stream sStream)
        {
            // A new field must go at the same position here and in Import; otherwise the two stop
            // matching and every later field is misread.
            sStream.WriteInteger(ItemID);
            sStream.WriteString(Code);
            sStream.WriteString(Description);
            sStream.WriteDecimal(Price);
            sStream.WriteBoolean(IsPromotion);
        }


    }
}
