/*
 * Runs a SELECT against the configured database and returns every result row in a DataSet. Select
 * builds the query text from a table name and a condition, then hands it to Query, which
 * parameterized callers also use directly.
 */
using System.Configuration;
using System.Data;
using System.Data.Common;
using Tortavia.MtcKit.Model;

namespace Tortavia.MtcKit.BLL
{
    /// <summary>
    /// Opens the connection string named after the DataBaseType in the program's config, through
    /// the provider factory of its providerName, and fills a DataSet with the query's rows.
    /// </summary>
    internal static class DbHelper
    {
        public static DataSet Select(DataBaseType dbType, string table, string where)
        {
            // The condition is pasted in exactly as written, so it must be a complete SQL boolean
            // expression.
            return Query(dbType, "SELECT * FROM " + table + " WHERE " + where, null, null);
        }

        public static DataSet Query(DataBaseType dbType, string sql, string paramName, object paramValue)
        {
            // A DataBaseType name with no matching config entry gives null here, and the next line
            // then throws NullReferenceException.
            ConnectionStringSettings setting = ConfigurationManager.ConnectionStrings[dbType.ToString()];
            DbProviderFactory factory = DbProviderFactories.GetFactory(setting.ProviderName);
            using (DbConnection conn = factory.CreateConnection())
            {
                conn.ConnectionString = setting.ConnectionString;
                DbCommand cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                // Without a paramName the SQL runs as given, and a single named value is the most
                // that can be bound.
                if (paramName != null)
                {
                    DbParameter param = cmd.CreateParameter();
                    param.ParameterName = paramName;
                    param.Value = paramValue;
                    cmd.Parameters.Add(param);
                }
                DbDataAdapter adapter = factory.CreateDataAdapter();
                adapter.SelectCommand = cmd;
                DataSet ds = new DataSet();
                // Fill opens the connection and closes it again when it finds it closed, so there
                // is no explicit Open. Each result set becomes one table.
                adapter.Fill(ds);
                return ds;
            }
        }
    }
}
