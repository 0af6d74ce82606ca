/*
 * Parses a connection string into a reusable SqlConnectionStringBuilder and publishes both the
 * builder and its normalized string through static MyDeclaration members.
 */
using System.Data.SqlClient;

namespace RetailMobility.Helpers
{
    public class DatabaseConnectionStringReader
    {
        private SqlConnectionStringBuilder m_sqcBuilder;

        /// <summary>
        /// Default constructor
        /// </summary>
        public DatabaseConnectionStringReader()
        {
            m_sqcBuilder = new SqlConnectionStringBuilder();
        }

        public SqlConnectionStringBuilder GetPCSConnectionString(string strData)
        {
            // Assigning ConnectionString parses it and replaces any earlier values; an unknown
            // keyword throws ArgumentException.
            m_sqcBuilder.ConnectionString = strData;
            MyDeclaration.SQLStringBuilder = m_sqcBuilder;
            MyDeclaration.SQLConnectionString = m_sqcBuilder.ConnectionString;
            return m_sqcBuilder;
        }
    }
}
