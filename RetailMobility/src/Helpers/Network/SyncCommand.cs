namespace RetailMobility.Helpers.Network
{
    /// <summary>
    /// Command bytes the PC sends to SyncServer. ShelfExitSync is 0xFF, which is also what a closed
    /// connection reads as, so a PC that disconnects ends the exchange.
    /// </summary>
    public enum SyncCommand : byte
    {
        Ping = 0x01,
        GetStocktakeID = 0x02,
        SetStocktakeID = 0x03,
        PrepareUploadStockItems = 0x04,
        UploadStockItems = 0x05,
        PrepareUploadStockCodes = 0x06,
        UploadStockCodes = 0x07,
        GetStockScanCount = 0x08,
        PrepareDownloadStockLevels = 0x09,
        DownloadStockLevels = 0x0A,
        ClearStockLevels = 0x0B,
        DownloadDatabase = 0x0C,
        UploadDatabase = 0x0D,
        ExitSync = 0x0E,
        PrepareUploadProducts = 0x0F,
        BatchUploadProducts = 0x10,
        PrepareUploadBarcodes = 0x11,
        BatchUploadBarcodes = 0x12,
        DownloadConfiguration = 0x13,
        UploadConfiguration = 0x14,
        GetProductDataTimestamp = 0x15,
        SetProductDataTimestamp = 0x16,
        KillApplication = 0xFE,
        ShelfExitSync = 0xFF
    }
}
