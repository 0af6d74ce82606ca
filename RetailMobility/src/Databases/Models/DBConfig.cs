/*
 * Holds one string setting as a key and value row; Key is the primary key, so
 * RMDatabase.InsertConfig replaces the value for an existing key rather than adding a second row.
 */
using SQLite;

namespace RetailMobility.Databases.Models
{
    public class DBConfig
    {
        /// <summary>
        /// Key [Key]
        /// </summary>
        [PrimaryKey]
        public string Key { get; set; } = string.Empty;


        /// <summary>
        /// Value
        /// </summary>
        public string Value { get; set; } = string.Empty;

        public DBConfig()
        {

        }

        public DBConfig(string strKey, string strValue)
        {
            Key = strKey;
            Value = strValue;
        }
    }
}
