/*
 * Registers the SQL Server Compact 4.0 provider factory at run time in the process's system.data
 * configuration section, which is read as a DataSet. Any existing row with the same invariant name
 * is removed first, and then a fresh row is added pointing at the SqlCeProviderFactory 4.0 type.
 */
using System;
using System.Configuration;
using System.Data;
using Resto.Front.Api;

namespace SQLCompact
{
    internal static class SQL40
    {
        public static void Initialize()
        {
            try
            {
                var providerName = "Microsoft SQL Server Compact Data Provider 4.0";
                var invariantName = "System.Data.SqlServerCe.3.5";
                var description = ".NET Framework Data Provider for Microsoft SQL Server Compact";
                var typeName = "System.Data.SqlServerCe.SqlCeProviderFactory, System.Data.SqlServerCe, Version=4.0.0.0, Culture=neutral, PublicKeyToken=89845dcd8080cc91";
               
                DataSet ds = ConfigurationManager.GetSection("system.data") as DataSet;
                // If the section is missing or empty nothing is registered, yet the success
                // message below is still logged.
                if (ds != null && ds.Tables.Count > 0)
                {
                    var table = ds.Tables[0];
                    foreach (DataRow row in table.Rows)
                    {
                        // The break ensures only the first matching row is removed, and the loop
                        // stops before the changed Rows collection is enumerated again.
                        if ((row["InvariantName"] as string) == invariantName)
                        {
                            table.Rows.Remove(row);
                            break;
                        }
                    }
                    // Values follow the column order name, description, invariant name, type name.
                    table.Rows.Add(providerName, description, invariantName, typeName);
                }
                PluginContext.Log.Info("Microsoft SQL Server Compact Data Provider 4.0 connected");

            }
            catch (ConstraintException)
            {
                PluginContext.Log.Info("Microsoft SQL Server Compact Data Provider 4.0 not connected");
            }
        }
    }
}
