/*
 * Splits a price, rounded to cents, into whole dollars and cents, plus the strings the layouts
 * draw.
 */
using System;

namespace Valtatia.RetailMobility.LabelLayout
{
    internal class PriceDetails
    {
        public decimal Price;
        public int Dollars;
        public int Cents;

        public string DollarsText => this.Cents != 0 ? this.Dollars + "." : this.Dollars.ToString();
        public string CentsText => this.Cents != 0 ? this.Cents.ToString("00") : string.Empty;

        public PriceDetails(decimal decPrice)
        {
            // Halves round to even: 12.345 gives "12." and "34"; 5.00 gives "5" and empty cents.
            this.Price = Math.Round(decPrice, 2);
            this.Dollars = (int) this.Price;
            this.Cents = (int) ((this.Price - this.Dollars) * 100);
        }
    }
}
