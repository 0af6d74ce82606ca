/*
 * Wraps one SQLite connection to the file at Globals.DatabaseFile and gives async lookup, count,
 * insert-or-replace, bulk update and delete calls for each model table, plus whole-file read and
 * replace. Every method goes through the single m_dbSQLite field. ReadDatabase and WriteDatabase
 * close that connection, work on the raw file, then open a fresh one. While they await, the field
 * is null, so no other call on this instance should be made until they finish. Single-row lookups
 * return null when nothing matches, and list queries have no ORDER BY, so row order is not
 * guaranteed.
 */
using RetailMobility.Databases.Models;
using RetailMobility.Helpers;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace RetailMobility.Databases.SQLite
{
    public class RMDatabase
    {
        /// <summary>
        /// The second constructor argument, true, makes sqlite-net store and bind DateTime values
        /// as ticks; the Timestamp comparison in DeleteAllStackTrace relies on column and parameter
        /// using that same form, and both reopen paths pass the same flag.
        /// </summary>
        private SQLiteAsyncConnection m_dbSQLite;
        /// <summary>
        /// Runs synchronously: each Wait blocks the calling thread until its table is created or
        /// brought up to date, and any failure surfaces from the constructor wrapped in an
        /// AggregateException.
        /// </summary>
        public RMDatabase()
        {
            // Connect to the database file
            m_dbSQLite = new SQLiteAsyncConnection(Globals.DatabaseFile, true);

            // Create the tables, (returns existing table if they exist).
            m_dbSQLite.CreateTableAsync<DBConfig>().Wait();
            m_dbSQLite.CreateTableAsync<DBStockCodes>().Wait();
            m_dbSQLite.CreateTableAsync<DBStockItems>().Wait();
            m_dbSQLite.CreateTableAsync<DBStockLevels>().Wait();
            m_dbSQLite.CreateTableAsync<DBBarcode>().Wait();
            m_dbSQLite.CreateTableAsync<DBProduct>().Wait();
            m_dbSQLite.CreateTableAsync<DBStackTraceLog>().Wait();
        }

        /// <summary>
        /// Returns a readable or writable stream for the database
        /// </summary>
        public FileStream GetDatabaseStream(bool blnWrite)
        {
            // Write mode uses FileMode.Create, which truncates an existing file to zero length
            // before anything is written, and locks it with FileShare.None; read mode needs the
            // file to exist and throws FileNotFoundException otherwise. Unlike ReadDatabase and
            // WriteDatabase, this leaves m_dbSQLite open, and the caller owns and must dispose the
            // returned stream.
            if (blnWrite)
                return new FileStream(Globals.DatabaseFile, FileMode.Create, FileAccess.Write, FileShare.None);
            else
                return new FileStream(Globals.DatabaseFile, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        /// <summary>
        /// Reads the entire database file and returns the contents as a byte array.
        /// Note that the database connection is closed first and then re-opened in
        /// order to allow access to the file.
        /// </summary>
        public async Task<byte[]> ReadDatabase()
        {
            // Close the connection
            if (m_dbSQLite != null)
            {
                // Closing releases the connection's handle before the file is opened directly;
                // clearing the field means a later call finding it already null skips the close.
                await m_dbSQLite.CloseAsync();
                m_dbSQLite = null;
            }

            // Read data from database
            byte[] abytDatabase;
            // If opening or reading throws here, the method exits with m_dbSQLite still null, and
            // every later call on this instance fails until the field is set again.
            using (FileStream stmDatabase = new FileStream(Globals.DatabaseFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // The array is sized from the file length, so a 4096-byte file gives a 4096-byte
                // array and an empty file gives an empty one.
                abytDatabase = new byte[stmDatabase.Length];
                stmDatabase.Read(abytDatabase, 0, abytDatabase.Length);
            }

            // Re-open the connection
            m_dbSQLite = new SQLiteAsyncConnection(Globals.DatabaseFile, true);

            // The reopened connection does not run CreateTableAsync again; it uses whatever tables
            // the file already holds.
            return abytDatabase;
        }

        /// <summary>
        /// Writes the entire database file with the specified of bytes.
        /// Note that the database connection is closed first and then re-opened in
        /// order to allow access to the file.
        /// </summary>
        public async Task WriteDatabase(Byte[] abytDatabase)
        {
            // Close the connection
            if (m_dbSQLite != null)
            {
                // From here until the reopen below, m_dbSQLite is null, so the file can be
                // rewritten with FileShare.None while this class holds no connection on it.
                await m_dbSQLite.CloseAsync();
                m_dbSQLite = null;
            }

            // Write data to database
            using (FileStream stmDatabase = new FileStream(Globals.DatabaseFile, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                // FileMode.Create has already truncated the file, so afterwards it holds exactly
                // these bytes: an empty array leaves an empty file. A null array throws here after
                // truncation, leaving the file empty and m_dbSQLite null. The new connection that
                // follows does not recreate tables, so the schema comes entirely from the written
                // bytes.
                stmDatabase.Write(abytDatabase, 0, abytDatabase.Length);
            }

            // Re-open the connection
            m_dbSQLite = new SQLiteAsyncConnection(Globals.DatabaseFile, true);
        }

        ///////////////////////////////////////////////////////////////////////
        // Config

        /// <summary>
        /// Gets a list of all config items
        /// </summary>
        public async Task<List<DBConfig>> GetConfigs()
        {
            // Loads every row into memory; an empty table gives an empty list, not null.
            return await m_dbSQLite.Table<DBConfig>().ToListAsync();
        }

        /// <summary>
        /// Looks up the specified config item
        /// </summary>
        public async Task<DBConfig> GetConfig(string strKey)
        {
            // Key is the primary key, so at most one row matches; returns null when the key is
            // absent.
            return await m_dbSQLite.FindAsync<DBConfig>(i => i.Key == strKey);
        }

        /// <summary>
        /// Inserts the specified config item
        /// </summary>
        public async Task InsertConfig(DBConfig objConfig)
        {
            // Insert-or-replace keyed on Key: saving a DBConfig whose Key already exists
            // overwrites its Value instead of failing, so this call is also the update path.
            await m_dbSQLite.InsertOrReplaceAsync(objConfig);
        }

        /// <summary>
        /// Deletes the specified config
        /// </summary>
        public async Task DeleteConfig(string strKey)
        {
            // The string is taken as the primary key value; a key that is not present deletes
            // nothing and does not throw.
            await m_dbSQLite.DeleteAsync<DBConfig>(strKey);
        }

        /// <summary>
        /// Deletes all configs
        /// </summary>
        public async Task DeleteAllConfigs()
        {
            // The raw SQL depends on the table being named after the class, which sqlite-net does
            // when no Table attribute is given; renaming the model class breaks this statement.
            // The table itself is kept, only its rows go.
            await m_dbSQLite.ExecuteAsync("DELETE FROM DBConfig");
        }

        ///////////////////////////////////////////////////////////////////////
        // StockCodes

        /// <summary>
        /// Gets a list of all stockCodes
        /// </summary>
        public async Task<List<DBStockCodes>> GetStockCodes()
        {
            return await m_dbSQLite.Table<DBStockCodes>().ToListAsync();
        }

        public async Task<int> GetStockCodeCount()
        {
            // Runs a COUNT query, so no rows are loaded just to size the table.
            return await m_dbSQLite.Table<DBStockCodes>().CountAsync();
        }

        /// <summary>
        /// Looks up the specified stockCode
        /// </summary>
        public async Task<DBStockCodes> GetStockCode(int intCodeID)
        {
            // CodeID is the primary key, so this finds at most one row, or null.
            return await m_dbSQLite.FindAsync<DBStockCodes>(i => i.CodeID == intCodeID);
        }

        /// <summary>
        /// Looks up the specified stockCode
        /// </summary>
        public async Task<DBStockCodes> GetStockCode(string strCode)
        {
            // Code is not a key, so several rows may share it; the first row SQLite returns is
            // used, or null if none match.
            return await m_dbSQLite.FindAsync<DBStockCodes>(i => i.Code == strCode);
        }

        public async Task<DBStockCodes> GetStockCode(int intCodeID, string strCode)
        {
            // Matches only when both values agree: asking for CodeID 5 with Code "A1" returns null
            // if row 5 holds any other code.
            return await m_dbSQLite.FindAsync<DBStockCodes>(i => (i.CodeID == intCodeID && i.Code == strCode));
        }

        /// <summary>
        /// Inserts the specified stockCode
        /// </summary>
        public async Task InsertStockCodes(DBStockCodes objStockCodes)
        {
            await m_dbSQLite.InsertOrReplaceAsync(objStockCodes);
        }

        /// <summary>
        /// Updates all the stockCodes
        /// </summary>
        public async Task UpdateAllStockCodes(List<DBStockCodes> lstStockCodes)
        {
            // Passing true runs every update in one transaction, so an exception rolls back all of
            // them. Rows are matched by CodeID, and an object whose CodeID is not in the table
            // updates nothing and is not inserted.
            await m_dbSQLite.UpdateAllAsync(lstStockCodes, true);
        }

        /// <summary>
        /// Deletes the specified stockCode
        /// </summary>
        public async Task DeleteStockCodes(int intCodeID)
        {
            // The int is taken as the CodeID primary key; an unknown ID deletes nothing.
            await m_dbSQLite.DeleteAsync<DBStockCodes>(intCodeID);
        }

        /// <summary>
        /// Deletes all stockCodes
        /// </summary>
        public async Task DeleteAllStockCodes()
        {
            await m_dbSQLite.ExecuteAsync("DELETE FROM DBStockCodes");
        }

        ///////////////////////////////////////////////////////////////////////
        // StockItems

        /// <summary>
        /// Gets a list of all StockItems
        /// </summary>
        public async Task<List<DBStockItems>> GetStockItems()
        {
            return await m_dbSQLite.Table<DBStockItems>().ToListAsync();
        }

        public async Task<int> GetStockItemsCount()
        {
            return await m_dbSQLite.Table<DBStockItems>().CountAsync();
        }

        /// <summary>
        /// Looks up the specified StockItem
        /// </summary>
        public async Task<DBStockItems> GetStockItem(int intItemID)
        {
            return await m_dbSQLite.FindAsync<DBStockItems>(i => i.ItemID == intItemID);
        }

        /// <summary>
        /// Inserts the specified StockItem
        /// </summary>
        public async Task InsertStockItem(DBStockItems objStockItem)
        {
            await m_dbSQLite.InsertOrReplaceAsync(objStockItem);
        }

        /// <summary>
        /// Updates all the stockitems
        /// </summary>
        public async Task UpdateAllStockItems(List<DBStockItems> lstStockItems)
        {
            // Same single-transaction update as UpdateAllStockCodes, matched on ItemID; unknown
            // IDs are not inserted.
            await m_dbSQLite.UpdateAllAsync(lstStockItems, true);
        }

        /// <summary>
        /// Deletes the specified StockItem
        /// </summary>
        public async Task DeleteStockItem(int intItemID)
        {
            await m_dbSQLite.DeleteAsync<DBStockItems>(intItemID);
        }

        /// <summary>
        /// Deletes all StockItems
        /// </summary>
        public async Task DeleteAllStockItems()
        {
            await m_dbSQLite.ExecuteAsync("DELETE FROM DBStockItems");
        }

        ///////////////////////////////////////////////////////////////////////
        // StockLevels

        /// <summary>
        /// Gets a list of all StockLevels
        /// </summary>
        public async Task<List<DBStockLevels>> GetStockLevels()
        {
            return await m_dbSQLite.Table<DBStockLevels>().ToListAsync();
        }

        public async Task<int> GetStockLevelCount()
        {
            return await m_dbSQLite.Table<DBStockLevels>().CountAsync();
        }

        /// <summary>
        /// Looks up the specified StockLevel
        /// </summary>
        public async Task<DBStockLevels> GetStockLevel(Guid guidLevelID)
        {
            // LevelID is the Guid primary key, so at most one row matches; null when absent.
            return await m_dbSQLite.FindAsync<DBStockLevels>(i => i.LevelID == guidLevelID);
        }

        /// <summary>
        /// Inserts the specified StockLevel
        /// </summary>
        public async Task InsertStockLevel(DBStockLevels objStockLevel)
        {
            await m_dbSQLite.InsertOrReplaceAsync(objStockLevel);
        }

        /// <summary>
        /// Updates all the StockLevels
        /// </summary>
        public async Task UpdateAllStockLevels(List<DBStockLevels> lstStockLevel)
        {
            // Matched on LevelID inside one transaction; objects with a LevelID not already stored
            // are not added.
            await m_dbSQLite.UpdateAllAsync(lstStockLevel, true);
        }

        /// <summary>
        /// Deletes the specified StockLevel
        /// </summary>
        public async Task DeleteStockLevel(Guid guidLevelID)
        {
            await m_dbSQLite.DeleteAsync<DBStockLevels>(guidLevelID);
        }

        /// <summary>
        /// Deletes all StockLevel
        /// </summary>
        public async Task DeleteAllStockLevels()
        {
            await m_dbSQLite.ExecuteAsync("DELETE FROM DBStockLevels");
        }

        ///////////////////////////////////////////////////////////////////////
        // Barcodes

        /// <summary>
        /// Gets a list of all Barcodes
        /// </summary>
        public async Task<List<DBBarcode>> GetBarcodes()
        {
            return await m_dbSQLite.Table<DBBarcode>().ToListAsync();
        }

        /// <summary>
        /// Looks up the specified Barcode
        /// </summary>
        public async Task<DBBarcode> GetBarcode(string strBarcode)
        {
            // Barcode is the primary key of DBBarcode, so at most one row matches; null when the
            // value is not stored.
            return await m_dbSQLite.FindAsync<DBBarcode>(i => (i.Barcode == strBarcode));
        }

        /// <summary>
        /// Inserts the specified Barcode
        /// </summary>
        public async Task InsertBarcode(DBBarcode objBarcode)
        {
            await m_dbSQLite.InsertOrReplaceAsync(objBarcode);
        }

        /// <summary>
        /// Deletes the specified Barcode
        /// </summary>
        public async Task DeleteBarcode(string strBarcode)
        {
            // Deletes by the Barcode primary key string; an unknown barcode deletes nothing.
            await m_dbSQLite.DeleteAsync<DBBarcode>(strBarcode);
        }

        /// <summary>
        /// Deletes all Barcodes
        /// </summary>
        public async Task DeleteAllBarcodes()
        {
            await m_dbSQLite.ExecuteAsync("DELETE FROM DBBarcode");
        }

        ///////////////////////////////////////////////////////////////////////
        // Products

        /// <summary>
        /// Gets a list of all DBProducts
        /// </summary>
        public async Task<List<DBProduct>> GetProducts()
        {
            return await m_dbSQLite.Table<DBProduct>().ToListAsync();
        }

        /// <summary>
        /// Looks up the specified DBProduct
        /// </summary>
        public async Task<DBProduct> GetProduct(string strProductCode)
        {
            // ProductCode is the primary key, so this returns one product or null.
            return await m_dbSQLite.FindAsync<DBProduct>(i => (i.ProductCode == strProductCode));
        }

        /// <summary>
        /// Inserts the specified DBProduct
        /// </summary>
        public async Task InsertProduct(DBProduct objProduct)
        {
            await m_dbSQLite.InsertOrReplaceAsync(objProduct);
        }

        /// <summary>
        /// Deletes the specified DBProduct
        /// </summary>
        public async Task DeleteProduct(string strProduct)
        {
            await m_dbSQLite.DeleteAsync<DBProduct>(strProduct);
        }

        /// <summary>
        /// Deletes all DBProducts
        /// </summary>
        public async Task DeleteAllProducts()
        {
            await m_dbSQLite.ExecuteAsync("DELETE FROM DBProduct");
        }

        ///////////////////////////////////////////////////////////////////////
        // Stack trace log

        public async Task<List<DBStackTraceLog>> GetStackTraceLog()
        {
            return await m_dbSQLite.Table<DBStackTraceLog>().ToListAsync();
        }

        /// <summary>
        /// Declared async void, so the caller cannot await it; the insert finishes some time after
        /// this method returns.
        /// </summary>
        public async void InsertStackTraceLog(DBStackTraceLog objStackTraceLog)
        {
            await m_dbSQLite.InsertOrReplaceAsync(objStackTraceLog);
        }
        /// <summary>
        /// Deletes all StackTrace entries older than 30 days
        /// </summary>
        public async Task DeleteAllStackTrace()
        {
            // Removes rows whose Timestamp is at or before the current local time minus 30 days: a
            // row logged 31 days ago is deleted, one logged 29 days ago is kept, and a row exactly
            // 30 days old at this instant is deleted because of the <= test.
            await m_dbSQLite.ExecuteAsync("DELETE FROM DBStackTraceLog WHERE Timestamp <= ?", DateTime.Now.AddDays(-30));
        }


    }
}
