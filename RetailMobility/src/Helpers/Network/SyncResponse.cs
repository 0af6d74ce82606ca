/*
 * Replies that SyncServer returns over the sync connection to tell the PC a command has finished.
 */
namespace RetailMobility.Helpers.Network
{
    /// <summary>
    /// Handshake bytes SyncServer sends when a command is done; each echoes its command's byte.
    /// </summary>
    public enum SyncResponse : byte
    {
        /// <summary>
        /// Success shares 0x01 with Ping, the command it answers under the echo rule.
        /// </summary>
        Success = 0x01,
        GetStocktakeIDCompleted = 0x02,
        SetStocktakeIDCompleted = 0x03,
        PrepareUploadStockItemsCompleted = 0x04,
        UploadStockItemsCompleted = 0x05,
        PrepareUploadStockCodesCompleted = 0x06,
        UploadStockCodesCompleted = 0x07,
        GetStockScanCountCompleted = 0x08,
        PrepareDownloadStockLevelsCompleted = 0x09,
        DownloadStockLevelsCompleted = 0x0A,
        ClearStockLevelsCompleted = 0x0B,
        DownloadDatabaseCompleted = 0x0C,
        UploadDatabaseCompleted = 0x0D,
        /// <summary>
        /// Nothing answers ExitSync, KillApplication or ShelfExitSync, so the values skip 0x0E here
        /// and stop at 0x16.
        /// </summary>
        PrepareUploadProductsCompleted = 0x0F,
        BatchUploadProductsCompleted = 0x10,
        PrepareUploadBarcodesCompleted = 0x11,
        BatchUploadBarcodesCompleted = 0x12,
        DownloadConfigurationCompleted = 0x13,
        UploadConfigurationCompleted = 0x14,
        GetProductDataTimestampCompleted = 0x15,
        SetProductDataTimestampCompleted = 0x16
    }
}
