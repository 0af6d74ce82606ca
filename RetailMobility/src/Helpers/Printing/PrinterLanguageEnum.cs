namespace RetailMobility.Helpers.Printing
{
    /// <summary>
    /// The wire protocol of the label printer.
    /// </summary>
    public enum PrinterLanguageEnum
    {
        ZPL,
        EscP,
        Raster
    }
}
