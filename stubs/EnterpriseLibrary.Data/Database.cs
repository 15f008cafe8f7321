// Stand-in for Enterprise Library's data block (Microsoft.Practices.EnterpriseLibrary.Data), which no registry here serves.
// Only the members the site calls: it opens the connection that Web.config names and calls a stored procedure through MySqlConnector.
using System.Configuration;
using System.Data;
using MySqlConnector;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public static class DatabaseFactory
    {
        // The site passes true; the name is always read as a connection string's name in the configuration.
        public static Database CreateDatabase(string name, bool fromConfiguration)
        {
            return new Database(ConfigurationManager.ConnectionStrings[name].ConnectionString);
        }
    }

    public class Database
    {
        private readonly string _connectionString;

        public Database(string connectionString)
        {
            _connectionString = connectionString;
        }

        // Calls the procedure with the values in the order of its parameters and returns its result sets.
        public DataSet ExecuteDataSet(string storedProcedureName, params object[] parameterValues)
        {
            using (MySqlConnection connection = new MySqlConnection(_connectionString))
            using (MySqlCommand command = connection.CreateCommand())
            {
                string[] names = new string[parameterValues.Length];
                for (int i = 0; i < parameterValues.Length; i++)
                {
                    names[i] = "@p" + i;
                    command.Parameters.AddWithValue(names[i], parameterValues[i]);
                }
                command.CommandText = "CALL " + storedProcedureName + "(" + string.Join(", ", names) + ")";

                DataSet ds = new DataSet();
                new MySqlDataAdapter(command).Fill(ds);
                return ds;
            }
        }
    }
}
