/*
 * Records one stock count: who counted, which item, at which location, how many and when, keyed on
 * a Guid LevelID so each count is its own row. Import and Export carry every field except
 * Uploaded, so that flag is never part of the binary record and keeps whatever value it has
 * locally. The parameter constructor also leaves Uploaded false.
 */
using ExtensionMethods;
using SQLite;
using System;
using System.IO;

namespace RetailMobility.Databases.Models
{
    public class DBStockLevels
    {
        /// <summary>
        /// Level ID [Key]
        /// </summary>
        [PrimaryKey]
        public Guid LevelID { get; set; }


        /// <summary>
        /// User
        /// </summary>
        public string User { get; set; } = string.Empty;


        /// <summary>
        /// Item ID
        /// </summary>
        public int ItemID { get; set; }


        /// <summary>
        /// Location
        /// </summary>
        public int Location { get; set; }


        /// <summary>
        /// Count
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// Timestamp
        /// </summary>
        public DateTime Timestamp { get; set; }


        /// <summary>
        /// Uploaded
        /// </summary>
        public bool Uploaded { get; set; }

        public DBStockLevels()
        {

        }

        /// <summary>
        /// Constructor to create an instance from the input parameters.
        /// </summary>
        public DBStockLevels(Guid guidLevelID, string strUser, int intItemID, int intLocation, int intCount, DateTime dteTimestamp)
        {
            // The caller supplies LevelID; RMDatabase.InsertStockLevel replaces any stored row
            // with the same Guid, so each count needs its own value.
            LevelID = guidLevelID;
            User = strUser;
            ItemID = intItemID;
            Location = intLocation;
            Count = intCount;
            Timestamp = dteTimestamp;
        }

        /// <summary>
        /// Called to import from a binary file stream.
        /// </summary>
        /// <param name="sStream">Stream to use as input.</param>
        public void Import(Stream sStream)
        {
            // Reads Guid, User, ItemID, Location, Count and Timestamp in that order; Uploaded is
            // not read and stays as it was.
            LevelID = sStream.ReadGuid();
            User = sStream.ReadString();
            ItemID = sStream.ReadInteger();
            Location = sStream.ReadInteger();
            Count = sStream.ReadInteger();
            Timestamp = sStream.ReadDateTime();
        }

        /// <summary>
        ///  Called to export to a binary file stream.
        /// </summary>
        /// <param name="sStream">Stream to used as input.</param>
        public void Export(Stream sStream)
        {
            // Mirrors Import's order so a written record reads back field for field; Uploaded is
            // not written.
            sStream.WriteGuid(LevelID);
            sStream.WriteString(User);
            sStream.WriteInteger(ItemID);
            sStream.WriteInteger(Location);
            sStream.WriteInteger(Count);
            sStream.WriteDateTime(Timestamp);
        }


    }
}
