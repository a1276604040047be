/*
 * Registers the SQL Server Compact provider at runtime in the provider table of the system.data
 * configuration section. It reads that section as a DataSet, removes the first row whose invariant
 * name matches, and adds a new row. A ConstraintException from this is logged as not connected;
 * other exceptions reach the caller.
 */
using System;
using System.Configuration;

namespace SQLCompact
{
    internal static class SQL40
    {
        public static void Initialize()
        {
            try
            {
                string providerName = "Microsoft SQL Server Compact Data Provider 4.0";
                string invariantName = "System.Data.SqlServerCe.3.5";
                string description = ".NET Framework Data Provider for Microsoft SQL Server Compact";


                string typeName
                    = "System.Data.SqlServerCe.SqlCeProviderFactory, System.Data.SqlServerCe, Version=4.0.0.0" +
                    ", Culture=neutral, PublicKeyToken=89845dcd8080cc91";

                // When the section is missing or has no tables, no row is added, yet the log line
                // below still runs.
                var ds
                    = ConfigurationManager.GetSection("system.data") as System.Data.DataSet;

                if
                (
                    ds != null && ds.Tables.Count > 0
                )
                {
                    System.Data.DataTable table = ds.Tables[0];

                    foreach (System.Data.DataRow row in table.Rows)
                    {
                        // The break ends enumeration right after the removal, so the loop does not
                        // continue over the changed collection.
                        if (row["InvariantName"] as string == invariantName)
                        {
                            table.Rows.Remove(row);
                            break;
                        }
                    }

                    // Values follow the provider table's column order: name, description,
                    // invariant name, type name.
                    table.Rows.Add(providerName, description, invariantName, typeName);
                }
                Resto.Front.Api.PluginContext.Log.Info(@"Microsoft SQL Server Compact Data Provider 4.0 connected");
            }
            catch (System.Data.ConstraintException)
            {
                Resto.Front.Api.PluginContext.Log.Info(@"Microsoft SQL Server Compact Data Provider 4.0 not connected");
            }
        }
    }
}
