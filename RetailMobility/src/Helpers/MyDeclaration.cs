using System.Data.SqlClient;

namespace RetailMobility.Helpers
{
    /// <summary>
    /// Shared state: the last connection string read by DatabaseConnectionStringReader.
    /// </summary>
    public static class MyDeclaration
    {
        public static SqlConnectionStringBuilder SQLStringBuilder;
        public static string SQLConnectionString;
    }
}
