/*
 * Holds the named SQL Server connection definitions that the settings library keeps as JSON in the
 * data folder, and turns one definition into a connection string. AppConnections is the
 * file-backed container. Each AppConnection entry is found by its alias elsewhere and then asked
 * for its string.
 */
using nucs.JsonSettings;
using System.Collections.Generic;
using System;
using System.Data.SqlClient;

namespace PririVio
{
    public class AppConnections : JsonSettings
    {
        public override string FileName { get; set; } = StaticHelpers.TalveTorDataFolder + "\\AppConnections.json";
        public List<AppConnection> ConnectionList = new List<AppConnection>();

        public AppConnections() { }
        public AppConnections(string fileName) : base(fileName) { }

    }
    public class AppConnection
    {
        public string DatabaseAlias { get; set; }
        public string ServerName { get; set; }
        public string InstanceName { get; set; }
        public string InitialCatalog { get; set; }
        public string UserID { get; set; }
        public string Password { get; set; }
        public string ConnectTimeout { get; set; }

        public string ConnectionString()
        {
            SqlConnectionStringBuilder constructedConnectionString = new SqlConnectionStringBuilder();
            // Without a ServerName the builder stays empty, so the method returns an empty string.
            if (ServerName != null)
            {
                if (InstanceName != null)
                {
                    // Example: ServerName "srv" and InstanceName "inst" give the data source
                    // srv\inst.
                    constructedConnectionString.DataSource = ServerName + "\\" + InstanceName;
                }
                else
                {
                    constructedConnectionString.DataSource = ServerName;
                }
                constructedConnectionString.InitialCatalog = InitialCatalog;
                constructedConnectionString.UserID = UserID;
                constructedConnectionString.Password = Password;
                if(ConnectTimeout != null)
                {
                    try
                    {
                        int ct = Convert.ToInt32(ConnectTimeout);
                        // Only values above 15 seconds are applied: "30" sets 30, while "10"
                        // leaves the builder's default of 15. A non-numeric or out-of-range value
                        // throws inside Convert, is logged, and does not stop the build.
                        if (ct > 15)
                        {
                            constructedConnectionString.ConnectTimeout = ct;
                        }
                    }
                    catch(Exception ex)
                    {
                        LogService.WriteToDebugLog("ConnectionTimeout in file AppConnections.json not in correct format");
                        LogService.WriteToErrorLog(ex);
                    }
                }
            }
            try
            {
               return constructedConnectionString.ToString();
             }
             catch
             {
                return "";
             }
        }

    }
}
