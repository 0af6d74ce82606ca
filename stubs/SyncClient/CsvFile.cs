// Part of the back-office PC stand-in: the CSV files its exchanges read and write (comma
// separated, a header line first, fields with commas or quotes in double quotes).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace SyncClient
{
    public static class CsvFile
    {
        /// <summary>
        /// The data lines of a CSV file, each split into its fields; the header line is skipped.
        /// </summary>
        public static List<string[]> Read(string strFile)
        {
            return File.ReadAllLines(strFile).Skip(1).Where(l => l.Trim().Length > 0).Select(SplitLine).ToList();
        }

        public static void Write(string strFile, string strHeader, IEnumerable<IEnumerable<string>> lstRows)
        {
            var sbFile = new StringBuilder(strHeader + "\n");
            foreach (IEnumerable<string> lstRow in lstRows)
                sbFile.Append(string.Join(",", lstRow.Select(Quote)) + "\n");
            File.WriteAllText(strFile, sbFile.ToString());
        }

        private static string Quote(string strField)
        {
            return strField.IndexOfAny(new[] { ',', '"', '\n' }) >= 0 ? "\"" + strField.Replace("\"", "\"\"") + "\"" : strField;
        }

        private static string[] SplitLine(string strLine)
        {
            var lstFields = new List<string>();
            var sbField = new StringBuilder();
            bool blnQuoted = false;
            for (int intPos = 0; intPos < strLine.Length; intPos++)
            {
                char chrChar = strLine[intPos];
                if (blnQuoted && chrChar == '"' && intPos + 1 < strLine.Length && strLine[intPos + 1] == '"')
                {
                    sbField.Append('"');
                    intPos++;
                }
                else if (chrChar == '"')
                    blnQuoted = !blnQuoted;
                else if (chrChar == ',' && !blnQuoted)
                {
                    lstFields.Add(sbField.ToString());
                    sbField.Clear();
                }
                else
                    sbField.Append(chrChar);
            }
            lstFields.Add(sbField.ToString());
            return lstFields.ToArray();
        }
    }
}
