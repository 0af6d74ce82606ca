/*
 * Turns a PrinterLanguageEnum value into a display name for one-way Xamarin.Forms bindings. Each
 * of the three listed members maps to a fixed label. Any other member, any non-enum value and null
 * all yield "Invalid value". Converting back always throws NotSupportedException.
 */
using System;
using System.Globalization;
using RetailMobility.Helpers;
using RetailMobility.Helpers.Printing;
using Xamarin.Forms;

namespace RetailMobility.ValueConverters
{
    public class PrinterLanguageEnumStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is PrinterLanguageEnum)
            {
                switch ((PrinterLanguageEnum)value)
                {
                    case PrinterLanguageEnum.ZPL:
                        return "Zebra Prnter Language";
                    case PrinterLanguageEnum.EscP:
                        return "Epson Printer Language";
                    case PrinterLanguageEnum.Raster:
                        return "Brother Raster";
                    default:
                        return "Invalid value";
                }
            }
            else
                return "Invalid value";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
