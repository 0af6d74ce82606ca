using System;

namespace RetailMobility.Helpers
{
    public class Converters
    {
        /// <summary>
        /// Converts a string to a boolean value
        /// </summary>
        /// <param name="strValue">The string value to convert</param>
        public static bool ConvertToBoolean(string strValue)
        {
            // Accepts only "true"/"false" (any case, surrounding whitespace allowed); null, empty
            // or anything else gives false.
            if (bool.TryParse(strValue, out bool blnResult))
            {
                return blnResult;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Converts a string to a decimal value
        /// </summary>
        /// <param name="strValue">The string value to convert</param>
        public static decimal ConvertToDecimal(string strValue)
        {
            // Returns -1 on failure, so a real -1 cannot be told apart from unparseable input;
            // parsing follows the current culture.
            if (Decimal.TryParse(strValue, out decimal decResult))
            {
                return decResult;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Converts a string to an integer value
        /// </summary>
        /// <param name="strValue">The string value to convert</param>
        public static int ConvertToInteger(string strValue)
        {
            // Null, empty, non-numeric or out-of-range text all return -1.
            if (int.TryParse(strValue, out int intResult))
            {
                return intResult;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Converts a string to a long value
        /// </summary>
        /// <param name="strValue">The string value to convert</param>
        public static long ConvertToLong(string strValue)
        {
            // Same -1 sentinel as the integer version, including for values beyond the long range.
            if (long.TryParse(strValue, out long intResult))
            {
                return intResult;
            }
            else
            {
                return -1;
            }
        }
    }
}
