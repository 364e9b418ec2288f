/*
 * Moves API data held in DataTables into SQL Server tables and reads back the latest load time for
 * each client. For each non-empty table, LoadDataToDatabase calls LoadDataTableToDB, which opens
 * its own connection. That method trims the columns to the target's metadata, stamps every row
 * with the client id and load time, checks whether the target exists, and then runs one of five
 * load methods built from the private table helpers. Table creation, structure updates, temp table
 * creation and metadata come from a stored procedure named by the plugin, and its @Routine
 * parameter selects the action. Schema and table names pass through QuoteName before they go into
 * SQL, and values are passed as parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace PririVio
{
    public class DBService
    {
        JobHelper jobHelper;
        string targetDatabase;
        DataSet dataSet;

        public DBService()
        {
            jobHelper = new JobHelper();
        }

        /// <summary>
        /// Returns the newest load time for a client, or 2001-01-01 when none is found or the query
        /// fails; connection problems throw instead.
        /// </summary>
        public DateTime GetJobCommandLastLoadDateTime(JobCommand JobCommand, Job Job, JobClient JobClient)
        {
            SqlConnection SQLCon;
            try
            {
                // The alias is resolved through the loaded connection list, so
                // AppSettings.LoadAppSettings must have run first.
                SQLCon = new SqlConnection(AppSettings.GetConnectionStringSetting(Job.DatabaseAlias));
            }
            catch (Exception ex)
            {
               // Failures to create or open the connection are rethrown with the command and alias
               // in the message, and the original exception survives only as text.
               throw new Exception("DBService GetJobCommandLastLoadDateTime Cannot create sql connection, can not get connectionstring from config file. Command: " + JobCommand.CommandName + " " + Job.DatabaseAlias+ "Error: " + ex.Message + " " + ex.InnerException);
            }

            try
            {
                SQLCon.Open();
            }
            catch (Exception ex)
            {
               throw new Exception("DBService GetJobCommandLastLoadDateTime Can not open database connection. Database alias: "+Job.DatabaseAlias+ "Error: "+ex.Message+" "+ex.InnerException);
            }
            // Picks the newest LoadDateTime for this client from the command's target table.
            SqlCommand cmd = new SqlCommand("SELECT top 1 LoadDateTime from " + QuoteName(JobCommand.SchemaName) + "." + QuoteName(JobCommand.TableName) +" where ClientID = @ClientId order by LoadDateTime desc", SQLCon);
            // A null ClientId is sent as an empty string, so the parameter always has a value.
            cmd.Parameters.Add(new SqlParameter("@ClientId", JobClient.ClientId ?? ""));
            DateTime LastLoadDateTime;
            try
            {
                object result = cmd.ExecuteScalar();
                // ExecuteScalar returns null when the client has no rows yet, and that case yields
                // the 2001-01-01 default.
                if (result != null)
                {
                    LastLoadDateTime = (DateTime)result;
                }
                else
                {
                    LastLoadDateTime = new DateTime(2001, 1, 1);
                }
            }
            catch(Exception ex)
            {
                // Any query failure, such as a missing table or a NULL LoadDateTime that fails the
                // cast, also returns the 2001-01-01 default instead of throwing.
                SQLCon.Close();
                return new DateTime(2001, 1, 1);
            }

            // Each call opens and closes its own connection.
            SQLCon.Close();
            return LastLoadDateTime;
        }

        public void LoadDataToDatabase(CommandDataPackage CommandDataPackage, DateTime LoadDateTime)
        {
            string DatabaseSchema = CommandDataPackage.JobCommand.SchemaName;
            // Every table in the package goes to the same database and schema with the same load
            // method.
            string ConnectionString = AppSettings.GetConnectionStringSetting(CommandDataPackage.Job.DatabaseAlias); 
            string PluginName = CommandDataPackage.JobCommand.PluginName;
            LoadMethod LoadMethod = CommandDataPackage.JobCommand.LoadMethod;
            string ClientId = CommandDataPackage.JobClient.ClientId;
            DataSet DataSet = CommandDataPackage.DataSet;

            foreach (DataTable DataTable in DataSet.Tables)
            {
                LogService.WriteToDebugLog("DBService LoadDataToDatabase Starting to load table:" + DataTable.TableName);
                if(DataTable.Rows.Count==0)
                {
                    LogService.WriteToDebugLog("DBService LoadDataToDatabase: "+ DataTable.TableName + " do not contain any data / new data.");
                    // An empty table is skipped; the tables after it are still loaded.
                    continue;
                }
                try
                {
                    // The first table that fails stops the loop with a wrapped exception, and the
                    // tables loaded before it stay in the database.
                    LoadDataTableToDB(ConnectionString, DatabaseSchema, DataTable, LoadMethod, PluginName, ClientId, LoadDateTime);
                }
                catch (Exception ex)
                {
                   throw new Exception("DBService LoadDataToDatabase Can not open database connection. " + ex.Message + " " + ex.InnerException);
                }

                LogService.WriteToDebugLog("DBService LoadDataToDatabase Finished");
            }
        }

        /// <summary>
        /// All steps run on one connection that this method opens. They must stay in this order,
        /// because column trimming needs the metadata and row stamping needs the added columns.
        /// </summary>
        private void LoadDataTableToDB(string ConnectionString, string DatabaseSchema, DataTable DataTable, LoadMethod LoadMethod, string PluginName, string ClientId, DateTime LoadDateTime)
        {
            String DestinationSchema = DatabaseSchema;

            string TargetTableName = DataTable.TableName;
            // dSource and DataTable refer to the same object, so the trimming and stamping below
            // change the table that FillTable later sends.
            DataTable dSource = DataTable;
            
            // This list is filled from the metadata's key fields and is used only by
            // TempFillReplaceRecords to match rows.
            List<string> JoinFields = new List<string>();

            SqlConnection SQLCon = new SqlConnection(ConnectionString);
            try
            {
                SQLCon.Open();
            }
            catch (Exception ex)
            {
               throw new Exception("DBService LoadDataTableToDB Can not open database connection. "+ex.Message+" "+ex.InnerException);                   
            }

            // remove columns from datatable that are not in the table metadata from PluginName
            if(LoadMethod != LoadMethod.CreateBasedOnAPIColumns)
            {
                DataSet MetaDataSet = new DataSet();
                // The plugin's stored procedure is read as returning two result sets: key field
                // names in the first and the target's columns in the second.
                SqlCommand SqlCommand = new SqlCommand(PluginName, SQLCon);
                SqlCommand.CommandType = CommandType.StoredProcedure;
                SqlCommand.Parameters.Add(new SqlParameter("@Routine", "GetTableMetaData"));
                SqlCommand.Parameters.Add(new SqlParameter("@TableName", TargetTableName));
                SqlCommand.ExecuteNonQuery();
                SqlDataAdapter da = new SqlDataAdapter(SqlCommand);
                // Fill runs the procedure and loads each returned result set into MetaDataSet in
                // order.
                da.Fill(MetaDataSet);

                foreach (DataRow DataRow in MetaDataSet.Tables[0].Rows)
                {
                    JoinFields.Add(DataRow["PrimaryField"].ToString());
                }

                // Columns are collected first and removed afterwards, because removing them while
                // enumerating Columns would throw.
                List<DataColumn> DCList = new List<DataColumn>();
                foreach (DataColumn DataColumnS in dSource.Columns)
                {
                    // found is true when the metadata has no column with the same name, compared
                    // with case counting, and that marks the source column for removal.
                    bool found = true;
                    foreach (DataColumn DataColumnT in MetaDataSet.Tables[1].Columns)
                    {
                        if (DataColumnT.ColumnName == DataColumnS.ColumnName)
                        {
                            found = false;
                        }
                    }
                    if (found)
                    {
                        DCList.Add(DataColumnS);
                    }
                }
                foreach (DataColumn DataColumn in DCList)
                {
                    dSource.Columns.Remove(DataColumn);
                }
            }

            // add ClientId and LoadDateTime columns if the datatable does not contain them
            bool ClientIdExist = false;
            bool LoadDateTimeExist = false;
            foreach (DataColumn DataColumn in dSource.Columns)
            {
                if (DataColumn.ColumnName == "ClientId")
                {
                    ClientIdExist = true;
                }
                if (DataColumn.ColumnName == "LoadDateTime")
                {
                    LoadDateTimeExist = true;
                }
            }

            if (!ClientIdExist)
            {
                // Added columns go to the end of the table, which matters because FillTable maps
                // columns by position.
                var DataColumnC = dSource.Columns.Add("ClientId", typeof(String));
                DataColumnC.AllowDBNull = true;
                DataColumnC.Unique = false;
            }
            if (!LoadDateTimeExist)
            {
                var DataColumnC = dSource.Columns.Add("LoadDateTime", typeof(DateTime));
                DataColumnC.AllowDBNull = true;
                DataColumnC.Unique = false;
            }

            // insert client Id and load datetime in datatable
            DataRow[] dr = dSource.Select();
            // dSource.Select() only supplies the row count, and every row gets the same
            // LoadDateTime and ClientId.
            for (int r = 0; r < dr.Length; r++)
            {
                dSource.Rows[r]["LoadDateTime"] = LoadDateTime;
                dSource.Rows[r]["ClientId"] = ClientId;
           }

            String sTableExists;
            try
            {
                SqlCommand SqlCommand = new SqlCommand("SELECT 'true' from sys.tables tbl inner join sys.schemas sch on tbl.schema_id = sch.schema_id " +
                                                    "where sch.name= @SchemaName and tbl.name = @TableName", SQLCon);
                SqlCommand.Parameters.Add(new SqlParameter("@SchemaName", DestinationSchema ?? ""));
                SqlCommand.Parameters.Add(new SqlParameter("@TableName", TargetTableName ?? ""));
                // When no table matches, ExecuteScalar yields null and ToString throws, so the
                // catch is the normal not-found path and leaves sTableExists null.
                sTableExists = SqlCommand.ExecuteScalar().ToString();
            }
            catch (Exception)
            {
                sTableExists = null;
                LogService.WriteToDebugLog("DBService LoadDataTableToDB target table do not exist in database:" + DestinationSchema + "." + TargetTableName);
            }

            // create a table based on API column list 
            if (LoadMethod == LoadMethod.CreateBasedOnAPIColumns)
            {
                if (sTableExists == "true")
                {
                    // An existing table is dropped so that the new one matches the current API
                    // columns exactly.
                    DropTable(SQLCon, DestinationSchema, TargetTableName);
                }
                CreateTableBasedOnAPI(SQLCon, DestinationSchema, TargetTableName, dSource.Columns);
                FillTable(SQLCon, DestinationSchema, TargetTableName, DataTable);
            }

            LogService.WriteToDebugLog("DBService LoadDataTableToDB LoadMethod:" + LoadMethod.ToString());
            ///////////////////////////////////////////////////////////////////////////
            //                      Load method option                       //
            if (LoadMethod == LoadMethod.DeleteFill)
            {
                if (sTableExists != "true")
                {
                    // The plugin creates a missing table, and the structure is then aligned before
                    // any rows change.
                    CreateTable(SQLCon, DestinationSchema, TargetTableName, PluginName);
                }
                UpdateTableStructure(SQLCon, DestinationSchema, TargetTableName, PluginName);
                // DeleteFill keeps other clients' rows: only rows with this ClientId are deleted
                // before the new rows are inserted.
                DeleteFromTable(SQLCon, DestinationSchema, TargetTableName, DataTable, ClientId);
                FillTable(SQLCon, DestinationSchema, TargetTableName, DataTable);
            }

            if (LoadMethod == LoadMethod.DropCreateFill)
            {
                if (sTableExists == "true")
                {
                    DropTable(SQLCon, DestinationSchema, TargetTableName);
                }
                CreateTable(SQLCon, DestinationSchema, TargetTableName, PluginName);
                FillTable(SQLCon, DestinationSchema, TargetTableName, DataTable);
            }

            if (LoadMethod == LoadMethod.TempFillReplaceTable)
            {
                // Example: the temp name is "tmp" followed by the 32 hex digits of a new GUID with
                // its dashes removed, so each load uses a distinct name.
                string tempTableName = "tmp" + System.Guid.NewGuid().ToString();
                tempTableName = tempTableName.Replace("-", "");
                CreateTempTable(SQLCon, DestinationSchema, TargetTableName, tempTableName, PluginName);
                FillTable(SQLCon, DestinationSchema, tempTableName, DataTable);
                // The target is dropped only after the temp table is filled, so a failed fill
                // leaves the old table in place.
                if (sTableExists == "true")
                {
                    DropTable(SQLCon, DestinationSchema, TargetTableName);
                }
                RenameTable(SQLCon, DestinationSchema, tempTableName, TargetTableName);
            }

            if (LoadMethod == LoadMethod.TempFillReplaceRecords)
            {
                string tempTableName = "tmp" + System.Guid.NewGuid().ToString();
                tempTableName = tempTableName.Replace("-", "");
                CreateTempTable(SQLCon, DestinationSchema, TargetTableName, tempTableName, PluginName);
                // New rows go into the temp table first, so the key match below has rows to join
                // against.
                FillTable(SQLCon, DestinationSchema, tempTableName, DataTable);
                if (sTableExists == "true")
                {
                    // Target rows whose key fields match a temp row are deleted, and then all new
                    // rows are inserted from the in-memory table, not from the temp table.
                    DeleteFromTableChangedRows(SQLCon, DestinationSchema, TargetTableName, tempTableName, JoinFields);
                    FillTable(SQLCon, DestinationSchema, TargetTableName, DataTable);
                    // The temp table is dropped only on this path; on the other path it is renamed
                    // to become the target.
                    DropTempTable(SQLCon, DestinationSchema, tempTableName);
                }
                else
                {
                    // When there is no target yet, the filled temp table simply becomes the
                    // target.
                    RenameTable(SQLCon, DestinationSchema, tempTableName, TargetTableName);
                }
            }

            SQLCon.Close();
            SQLCon.Dispose();
        }

        private void DropTable(SqlConnection SQLCon, string SchemaName, string TableName)
        {
            LogService.WriteToDebugLog("DBService DropTable:" + SchemaName + "." + TableName);
            // Names are bracket-quoted because DDL cannot take them as parameters.
            SqlCommand cmd = new SqlCommand("DROP TABLE " + QuoteName(SchemaName) + "." + QuoteName(TableName), SQLCon);
            cmd.ExecuteNonQuery();

        }

        private void CreateTable(SqlConnection SQLCon, string SchemaName, string TableName, string PluginName)
        {
            LogService.WriteToDebugLog("DBService CreateTable:" + SchemaName + "." + TableName);
            // The plugin name is the stored procedure name, and @Routine selects which action it
            // performs.
            SqlCommand SqlCommand = new SqlCommand(PluginName, SQLCon);
            SqlCommand.CommandType = CommandType.StoredProcedure;
            SqlCommand.Parameters.Add(new SqlParameter("@Routine", "CreateTable"));
            SqlCommand.Parameters.Add(new SqlParameter("@SchemaName", SchemaName));
            SqlCommand.Parameters.Add(new SqlParameter("@TableName", TableName));
            SqlCommand.ExecuteNonQuery();
        }

        private void CreateTableBasedOnAPI(SqlConnection SQLCon, string SchemaName, string TableName, DataColumnCollection DataColumns)
        {
            // Each column gets a type: DateTime becomes datetime, and every other type becomes
            // nvarchar(max).
            string sqlComm = @"CREATE TABLE " + QuoteName(SchemaName) + "." + QuoteName(TableName) + "(";
            foreach (DataColumn column in DataColumns)
            {
                string formatStr;
                if (column.DataType == typeof(System.DateTime))
                {
                    formatStr = " datetime";
                }
                else
                {
                    formatStr = " nvarchar(max)";
                }
                sqlComm = sqlComm + "[" + column.ColumnName.Replace("]", "]]") + "]" + formatStr +",";
            }
            // This removes the trailing comma. Example: columns Id (string) and LoadDateTime give
            // CREATE TABLE [s].[t]([Id] nvarchar(max),[LoadDateTime] datetime). At least two
            // columns always exist here, because ClientId and LoadDateTime were added earlier.
            sqlComm = sqlComm.Substring(0, sqlComm.Length - 1);
            sqlComm = sqlComm + ")";

            SqlCommand SqlCommand = new SqlCommand(sqlComm, SQLCon);
            SqlCommand.ExecuteNonQuery();
        }

        private void CreateTempTable(SqlConnection SQLCon, string SchemaName, string TableName, string TempTableName, string PluginName)
        {
            LogService.WriteToDebugLog("DBService CreateTempTable:" + SchemaName + "." + TableName + " TempTable:" + TempTableName);
            SqlCommand SqlCommand = new SqlCommand(PluginName, SQLCon);
            SqlCommand.CommandType = CommandType.StoredProcedure;
            SqlCommand.Parameters.Add(new SqlParameter("@Routine", "CreateTempTable"));
            SqlCommand.Parameters.Add(new SqlParameter("@TempTableName", TempTableName));
            SqlCommand.Parameters.Add(new SqlParameter("@SchemaName", SchemaName));
            SqlCommand.Parameters.Add(new SqlParameter("@TableName", TableName));
            SqlCommand.ExecuteNonQuery();
        }

        private void UpdateTableStructure(SqlConnection SQLCon, string SchemaName, string TableName, string PluginName)
        {
            LogService.WriteToDebugLog("DBService UpdateTableStructure:" + SchemaName + "." + TableName);
            SqlCommand SqlCommand = new SqlCommand(PluginName, SQLCon);
            SqlCommand.CommandType = CommandType.StoredProcedure;
            SqlCommand.Parameters.Add(new SqlParameter("@Routine", "UpdateTableStructure"));
            SqlCommand.Parameters.Add(new SqlParameter("@SchemaName", SchemaName));
            SqlCommand.Parameters.Add(new SqlParameter("@TableName", TableName));
            SqlCommand.ExecuteNonQuery();
        }

        private void FillTable(SqlConnection SQLCon, string SchemaName, string TableName, System.Data.DataTable DataTable)
        {
            LogService.WriteToDebugLog("DBService FillTable:" + SchemaName + "." + TableName);
            using (SqlBulkCopy bulkCopy = new SqlBulkCopy(SQLCon))
            {

                // Reuses the connection timeout, in seconds, as the bulk copy timeout.
                bulkCopy.BulkCopyTimeout = SQLCon.ConnectionTimeout;
                bulkCopy.DestinationTableName = QuoteName(SchemaName) + "." + QuoteName(TableName);
                // Without column mappings the bulk copy maps by position, so the DataTable's
                // column order must match the destination table.
                bulkCopy.WriteToServer(DataTable);
            }
        }

        private void DeleteFromTable(SqlConnection SQLCon, string SchemaName, string TableName, System.Data.DataTable DataTable, string ClientId)
        {
            LogService.WriteToDebugLog("DBService DeleteFromTable:" + SchemaName + "." + TableName);
            SqlCommand SqlCommand = new SqlCommand("DELETE FROM " + QuoteName(SchemaName) + "." + QuoteName(TableName) + " where ClientId = @ClientId", SQLCon);
            // A null ClientId becomes an empty string, which matches only rows stored with an
            // empty id.
            SqlCommand.Parameters.Add(new SqlParameter("@ClientId", ClientId ?? ""));
            // Uses the connection timeout, in seconds, as the command timeout.
            SqlCommand.CommandTimeout = SQLCon.ConnectionTimeout;
            SqlCommand.ExecuteNonQuery();
        }

        private void RenameTable(SqlConnection SQLCon, string SchemaName, string OldTableName, string NewTableName)
        {
            LogService.WriteToDebugLog("DBService RenameTable:" + SchemaName + "." + OldTableName + " to" + NewTableName);
            SqlCommand SqlCommand = new SqlCommand("exec sp_rename @OldName, @NewName", SQLCon);
            // sp_rename takes the old name with its schema and the new name without one, so the
            // table stays in the same schema.
            SqlCommand.Parameters.Add(new SqlParameter("@OldName", SchemaName + "." + OldTableName));
            SqlCommand.Parameters.Add(new SqlParameter("@NewName", NewTableName ?? ""));
            SqlCommand.ExecuteNonQuery();
        }

        private void DeleteFromTableChangedRows(SqlConnection SQLCon, string SchemaName, string TableName, string TempTableName, List<string> JoinFields)
        {
            string TargetTable = QuoteName(SchemaName) + "." + QuoteName(TableName);
            string JoinClause = " on TMP.";
            foreach (string field in JoinFields)
            {
                // Example: fields Id and Date build " on TMP.[Id] = [s].[t].[Id] AND TMP.[Date] =
                // [s].[t].[Date] AND TMP.".
                JoinClause += QuoteName(field) + " = " + TargetTable + "." + QuoteName(field) + " AND TMP.";
            }
            // Cutting 8 characters removes the final "AND TMP." and leaves a trailing space; an
            // empty field list leaves an empty clause.
            JoinClause = StaticHelpers.Left(JoinClause, JoinClause.Length - 8);
            LogService.WriteToDebugLog("DBService DeleteFromTableChangedRows:" + SchemaName + "." + TableName + " and TempTable: " + TempTableName + " JoinClause: " + JoinClause);
            // The join has no ClientId filter of its own, so matching rows are deleted for any
            // client unless ClientId is one of the key fields.
            SqlCommand SqlCommand = new SqlCommand("DELETE " + TargetTable + " FROM " + TargetTable + " INNER JOIN " + QuoteName(SchemaName) + "." + QuoteName(TempTableName) + " TMP " + JoinClause, SQLCon);
            SqlCommand.CommandTimeout = SQLCon.ConnectionTimeout;
            SqlCommand.ExecuteNonQuery();
        }

        private void DropTempTable(SqlConnection SQLCon, string SchemaName, string TableName)
        {
            LogService.WriteToDebugLog("DBService DropTempTable:" + SchemaName + "." + TableName);
            SqlCommand SqlCommand = new SqlCommand("DROP TABLE " + QuoteName(SchemaName) + "." + QuoteName(TableName), SQLCon);
            SqlCommand.ExecuteNonQuery();
        }

        private static string QuoteName(string name)
        {
            // Wraps a name in brackets and doubles any closing bracket; for example, a]b becomes
            // [a]]b] and null becomes [].
            return "[" + (name ?? "").Replace("]", "]]") + "]";
        }

    }
}
