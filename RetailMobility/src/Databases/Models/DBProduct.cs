/*
 * Describes one product row keyed on ProductCode, with a standard price plus optional condition,
 * price flag, current price, promotion end date and info flags. FromStream fills it from a binary
 * record in which the three fixed fields come first, then one mask byte whose bits say which
 * optional fields follow, read in bit order. On a new instance, optional fields whose bits are
 * clear stay null for the nullable price and date, and empty for the strings.
 */
using ExtensionMethods;
using SQLite;
using System;
using System.IO;

namespace RetailMobility.Databases.Models
{
    public class DBProduct
    {
        /// <summary>
        /// Product Code [Key]
        /// </summary>
        [PrimaryKey]
        public string ProductCode { get; set; } = string.Empty;


        /// <summary>
        /// Description
        /// </summary>
        public string Description { get; set; } = string.Empty;


        /// <summary>
        /// Standard Price
        /// </summary>
        public decimal StandardPrice { get; set; }

        /// <summary>
        /// Condition
        /// </summary>
        public string Condition { get; set; } = string.Empty;

        /// <summary>
        /// Price Flag
        /// </summary>
        public string PriceFlag { get; set; } = string.Empty;

        /// <summary>
        /// Current  Price
        /// </summary>
        public Nullable<decimal> CurrentPrice { get; set; }

        /// <summary>
        /// Promo End Date
        /// </summary>
        public Nullable<DateTime> PromoEndDate { get; set; }

        /// <summary>
        /// Future use flags
        /// </summary>
        public string InfoFlags { get; set; } = string.Empty;

        public DBProduct()
        {

        }

        /// <summary>
        /// Constructor to create an instance from the input parameters.
        /// </summary>
        public DBProduct(string strProductCode, string strDescription, decimal decStandardPrice, string strCondition, string strPriceFlag, Nullable<decimal> decCurrentPrice, Nullable<DateTime> dtePromoEndDate, string strInfoFlags)
        {
            ProductCode = strProductCode;
            Description = strDescription;
            StandardPrice = decStandardPrice;
            Condition = strCondition;
            PriceFlag = strPriceFlag;
            CurrentPrice = decCurrentPrice;
            PromoEndDate = dtePromoEndDate;
            InfoFlags = strInfoFlags;
        }


        /// <summary>
        /// Called to load the model from a binary file stream.
        /// </summary>
        /// <param name="sStream">Stream to use as input.</param>
        public void FromStream(Stream sStream)
        {
            ProductCode = sStream.ReadString();
            Description = sStream.ReadString();
            StandardPrice = sStream.ReadDecimal();
            // ReadByte returns -1 at the end of the stream, which this cast turns into 0xFF, so
            // every optional field would then be attempted.
            byte bytDataMask = (byte)sStream.ReadByte();
            // Each bit gates one optional field, lowest bit first; mask 0x05 reads a Condition
            // char and then a CurrentPrice decimal, skipping PriceFlag and PromoEndDate. Condition
            // and PriceFlag are single characters kept as one-character strings. A clear bit
            // leaves that property untouched, so a reused instance keeps its old value.
            if ((bytDataMask & 0x01) != 0)
                Condition = sStream.ReadChar().ToString();
            if ((bytDataMask & 0x02) != 0)
                PriceFlag = sStream.ReadChar().ToString();
            if ((bytDataMask & 0x04) != 0)
                CurrentPrice = sStream.ReadDecimal();
            if ((bytDataMask & 0x08) != 0)
                PromoEndDate = sStream.ReadDateTime();
            // Unlike the other optional fields, InfoFlags is always assigned: a clear 0x10 bit
            // sets it to empty instead of keeping a previous value.
            if ((bytDataMask & 0x10) != 0)
                InfoFlags = sStream.ReadString();
            else
                InfoFlags = string.Empty;
        }
    }
}
