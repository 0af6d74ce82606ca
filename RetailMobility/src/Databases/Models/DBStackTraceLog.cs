/*
 * Holds one logged error description with the local time the record was created, which
 * DeleteAllStackTrace uses to expire entries after 30 days.
 */
using System;

namespace RetailMobility.Databases.Models
{
    public class DBStackTraceLog
    {
        /// <summary>
        /// StackTaceLog
        /// </summary>
        public string Description { get; set; }

        public DateTime Timestamp { get; set; } = DateTime.Now;

        public DBStackTraceLog()
        {

        }
    }
}
