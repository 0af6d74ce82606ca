/*
 * Writes debug text to the console, including exception reports that recurse through inner
 * exceptions, with each nesting level indented four spaces further than its parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.CompilerServices;

namespace RetailMobility.Helpers
{
    class DebugLog
    {
        /// <summary>
        /// Indent size
        /// </summary>
        private const int INDENT_SIZE = 4;

        /// <summary>
        /// Secondary indent size
        /// </summary>
        private const int INDENT_SUB_SIZE = 1;

        /// <summary>
        /// Writes a simple debug line
        /// </summary>
        /// <param name="strLine">The line to write to the log</param>
        public static void WriteLine(string strLine)
        {          
            System.Console.WriteLine(strLine);
        }

        /// <summary>
        /// When the argument is omitted, the compiler fills strCaller with the calling member's
        /// name, so the report header names the member that logged the exception.
        /// </summary>
        public static void WriteException(Exception eException, [CallerMemberName] string strCaller = null)
        {
            StringBuilder sbBuilder = new StringBuilder();
            sbBuilder.AppendLine("Exception in " + strCaller + ":");
            sbBuilder.Append(BuildExceptionReport(eException, 0));
            System.Console.Write(sbBuilder.ToString());
        }

        /// <summary>
        /// Details sit one space deeper than the exception header and stack lines two deeper, so a
        /// first-level inner exception has its header at 4 spaces, its message at 5 and its stack
        /// lines at 6.
        /// </summary>
        private static string BuildExceptionReport(Exception eException, int intIndent)
        {           
            StringBuilder sbReport = new StringBuilder();
            sbReport.AppendLine(new string(' ', intIndent) + "Exception: " + eException.GetType().Name);
            sbReport.AppendLine(new string(' ', intIndent + INDENT_SUB_SIZE) + "Message: " + eException.Message);
            sbReport.AppendLine(new string(' ', intIndent + INDENT_SUB_SIZE) + "Stack trace:");
            // StackTrace is null for an exception that was never thrown; it is then taken as
            // empty.
            foreach (var strLine in SplitString(eException.StackTrace ?? string.Empty))
            {
                sbReport.AppendLine(new string(' ', intIndent + INDENT_SUB_SIZE * 2) + strLine);
            }

            sbReport.AppendLine((eException.StackTrace ?? string.Empty).TrimEnd('\r', '\n'));

            // The exact type test sends only a plain AggregateException through each item of
            // InnerExceptions; a subclass of it follows the single InnerException path below.
            if (eException.GetType().Equals(typeof(AggregateException)))
            {
                foreach (Exception eInner in ((AggregateException)eException).InnerExceptions)
                {
                    sbReport.Append(BuildExceptionReport(eInner, intIndent + INDENT_SIZE));
                }
            }
            else if (eException.InnerException != null)
            {
                sbReport.Append(BuildExceptionReport(eException.InnerException, intIndent + INDENT_SIZE));
            }            

            return sbReport.ToString();
        }

        private static List<string> SplitString(string strToSplit)
        {
            List<string> lstOutput = new List<string>();
            // Only the "\r\n" sequence splits lines, so a trace using bare "\n" stays one entry;
            // blank entries are dropped before each line is trimmed.
            string[] astrLines = strToSplit.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach(string strLine in astrLines)
            {
                lstOutput.Add(strLine.Trim());
            }

            return lstOutput;
        }
    }
}
