/*
 * Exports accounting data from a paged REST API into a DataSet, driven by a JSON settings file
 * that lists each API's table names and flags. ExecuteCommand reads the job's parameters, loads
 * the settings, then calls RequestData for the main table and RequestSubTableData to turn nested
 * JSON arrays into child tables. The "vouchers" API is handled differently: it is fetched once per
 * financial year and the per-year tables are merged. RequestData reads a first page for errors and
 * the page count, then every page, and, unless told not to, one detail request per listed record.
 * The settings, base URL and credentials sit in instance fields that ExecuteCommand fills before
 * the request methods read them, so calls on one instance share that state.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.IO;
using PririVio;
using RestSharp;
using System.Linq;
using System.Collections;
using Newtonsoft.Json.Linq;
using FortnoxPlugin;

namespace Fortnox
{
    public class FortnoxPlugin : IPlugin
    {
        /// <summary>
        /// Holds the last loaded or generated settings. GetTableName reads it without loading, so
        /// it is null until APINameList, ExecuteCommand or GeneratePluginJsonFile has run.
        /// </summary>
        private PluginMetaData pluginMetaData;
        /// <summary>
        /// One set of serializer settings is used for every page parse and every sub-table parse.
        /// </summary>
        private JsonSerializerSettings settings;
        private APIMetaData apiMetaData;
        private JobHelper jobHelper = new JobHelper();
        /// <summary>
        /// The base address and credentials are filled in by ExecuteCommand and added to every
        /// request that RequestData builds.
        /// </summary>
        private string baseApiUrl = "";
        private string accessToken = "";
        private string clientSecret = "";

        public FortnoxPlugin()
        {
            settings = new JsonSerializerSettings();
            // Copies the current culture so that numbers are parsed with the machine's decimal
            // separator.
            settings.Culture = new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentCulture.ToString());
            settings.Culture.NumberFormat.NumberDecimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            // Dates stay as strings in the tables rather than being parsed into DateTime values.
            settings.DateParseHandling = DateParseHandling.None;
            settings.Converters.Add(new CustomDataTableConverter());
        }

        public string Name => "FortnoxPlugin";


        /// <summary>
        /// Looks up the main table name for the API named by the job's GetApiName parameter in the
        /// settings that are already loaded; it does not load the file itself. If nothing is loaded
        /// yet, or the name is unknown, the lookup throws and is rethrown with the message below.
        /// </summary>
        public string GetTableName(JobCommand JobCommand, Job Job, JobClient JobClient)
        {
            string ApiName = jobHelper.GetCommandParameterValue("GetApiName", JobCommand, Job, JobClient);

            try
            {
                string mainTableName = pluginMetaData.GetAPIMetaData(ApiName).MainTableName;
                return mainTableName;
            }
            catch (Exception ex)
            {
                throw new Exception("FortnoxPlugin GetTableName Can not read file or parse into a valid PluginMeta Data object. " + ex.InnerException);
            }
        }



        /// <summary>
        /// Writes the default settings file and keeps those defaults as the current settings.
        /// </summary>
        public string GeneratePluginJsonFile()
        {
            pluginMetaData = new PluginMetaData();
            string message = pluginMetaData.GeneratePluginJsonFile();
            return message;
        }

        /// <summary>
        /// Reloads the settings file on every read, and the names follow the order of the entries
        /// in the file.
        /// </summary>
        public List<string> APINameList
        {
            get
            {
                try
                {
                    List<string> apiNameList = GetAPINameList();
                    return apiNameList;
                }
                catch (Exception ex)
                {
                    throw new Exception("FortnoxPlugin APINameList Cannot load Plugin Metadata. Can not read file or parse into a valid PluginMeta Data object. " + ex.InnerException);
                }
            }
        }
        private List<string> GetAPINameList()
        {
            try
            {
                pluginMetaData = FortnoxPlugin.LoadPluginMetaData();
            }
            catch (Exception ex)
            {
                throw new Exception("FortnoxPlugin GetAPINameList Cannot load Plugin Metadata. Can not read file or parse into a valid PluginMeta Data object. " + ex.Message + " " + ex.InnerException);
            }

            List<string> apiNameList = new List<string>();
            foreach (APIMetaData metadata in pluginMetaData.APIMetaData)
            {
                apiNameList.Add(metadata.APIName);
            }
            return apiNameList;
        }

        /// <summary>
        /// Reads the job's parameters, loads the settings, fetches the main table and its sub
        /// tables into a DataSet, and wraps that DataSet with the job objects. Any failure while
        /// fetching is rethrown as one exception carrying the API name, so the command either
        /// returns a package or throws.
        /// </summary>
        public CommandDataPackage ExecuteCommand(JobCommand JobCommand, Job Job, JobClient JobClient)
        {
            LogService.WriteToDebugLog("FortnoxPlugin Recived JobCommand: " + JobCommand.CommandName);

            string apiName = jobHelper.GetCommandParameterValue("GetApiName", JobCommand, Job, JobClient);
            // The last load time becomes the lastmodified filter, in the text format sent to the
            // API. It is dropped below when the API entry has UseLastModified off.
            string dateTimeLastModified = JobCommand.LastLoadDateTime.ToString("yyyy-MM-dd HH:mm:ss");

            // The token and secret are stored in fields because RequestData adds them as headers
            // to every request it builds.
            accessToken = jobHelper.GetCommandParameterValue("AccessToken", JobCommand, Job, JobClient);
            clientSecret = jobHelper.GetCommandParameterValue("ClientSecret", JobCommand, Job, JobClient);
            string getFirstXRows = jobHelper.GetCommandParameterValue("GetFirstXRows", JobCommand, Job, JobClient);
            // This value stands for no row limit. RequestData stops early only when its row
            // counter or its computed page limit reaches the limit.
            int FirstXRows = 999999999;
            string fromFinancialYearDate = jobHelper.GetCommandParameterValue("FromFinancialYearDate", JobCommand, Job, JobClient);
            bool onlyListFields = false;
            try
            {
                // Convert.ToBoolean treats null as false. Any other text than true or false
                // throws, is logged, and leaves list-only mode off.
                onlyListFields = Convert.ToBoolean(jobHelper.GetCommandParameterValue("OnlyListFields", JobCommand, Job, JobClient));
            }
            catch (Exception ex)
            {
                LogService.WriteToDebugLog("Cannot cast OnlyListFields to bool.");
                LogService.WriteToErrorLog(ex);
            }
            bool allColAsString = false;
            // Only RequestSubTableData receives this flag: for SQLite targets every sub-table
            // column is typed as string.
            if (JobCommand.TargetType == TargetType.LocalStorage_SQLite)
            {
                allColAsString = true;
            }


            if (!string.IsNullOrEmpty(getFirstXRows)) // If GetFirstXRows is empty, then we want data, so we set a dummy number (999999999), else we parse it from string to int for future compare use
            {
                // A non-empty value that is not numeric throws here, before any metadata is loaded.
                FirstXRows = Int32.Parse(getFirstXRows);
            }

            // An empty or null secret is replaced by a fixed string, so the client-secret header
            // is always present.
            if (clientSecret == "" || clientSecret == null){ clientSecret = "YOUR_CLIENT_SECRET"; }

            try
            {
                // The settings file is read again for each command. An unknown API name gives a
                // null entry here without throwing.
                pluginMetaData = FortnoxPlugin.LoadPluginMetaData();
                apiMetaData = pluginMetaData.GetAPIMetaData(apiName);
            }
            catch (Exception ex)
            {
                throw new Exception("ExecuteCommand Cannot load Plugin Metadata. Can not read file or parse into a valid PluginMeta Data object.", ex);
            }

            bool useLastModified = true;

            try
            {
                baseApiUrl = pluginMetaData.APIURL;
                // An unknown API name fails here, because its entry is null, and the command ends
                // with the message below.
                useLastModified = pluginMetaData.GetAPIMetaData(apiName).UseLastModified;                
            }
            catch (Exception ex)
            {
                throw new Exception("Can not find the APIURL, SingularObjectName, PluralObjecctName or UseLastModified in the Plugin metadatafile for API:"+ apiName + ex.Message + " " + ex.InnerException);
            }

            // With UseLastModified off the filter is null, so RequestData sends no lastmodified
            // parameter and the API returns all records.
            if (!useLastModified)
            {
                dateTimeLastModified = null;
            }

            string debugMessage = "";
            debugMessage = "ApiName: " + apiName; debugMessage += "|";
            debugMessage += "LastModified:" + dateTimeLastModified; debugMessage += "|";
            // The token is masked in the debug log; the log shows only whether it is set.
            debugMessage += "T:" + (string.IsNullOrEmpty(accessToken) ? "" : "***");debugMessage += "|";
            debugMessage += "GetFirstXRows: " + FirstXRows.ToString(); debugMessage += "|";
            debugMessage += "FromFinancialYearDate: " + fromFinancialYearDate;
            LogService.WriteToDebugLog(debugMessage);


            DataSet dataSet = new DataSet();
            try
            {
                // Vouchers are fetched per financial year. The years are listed first, and each
                // qualifying year's id is passed as the financialyear parameter. The results of
                // the separate requests are merged into one Vouchers table and one VoucherRows
                // table.
                if (apiMetaData.APIName == "vouchers")
                {
                    // Get financialyears and then all combinations of all vouchers for that year and then merge that together   
                    APIMetaData financialYearsMetaData = pluginMetaData.GetAPIMetaData("financialyears");
                    // The years request uses an empty lastmodified value, which RequestData skips,
                    // so every year is listed regardless of the last load time. The row limit
                    // still applies to this request.
                    DataTable dataTableFinancialyears = RequestData(financialYearsMetaData, "", FirstXRows, null, onlyListFields);

                    DataView dataView = dataTableFinancialyears.DefaultView;
                    // Sorting by Id sets the order of the per-year requests, so vouchers are
                    // merged year by year in Id order.
                    dataView.Sort = "Id";
                    DataTable sortedFinancialYears = dataView.ToTable();

                    DataTable mainTableMergedFinancialYears = new DataTable();
                    mainTableMergedFinancialYears.TableName = "Vouchers";

                    DataTable subTableMergedFinancialYears = new DataTable();
                    subTableMergedFinancialYears.TableName = "VoucherRows";

                    foreach (DataRow row in sortedFinancialYears.Rows)
                    {
                        // check if financial year date match the criteria
                        int inputFinancialYearFromDate = 0;
                        // The dashes are removed and the digits are compared as an integer, so
                        // later start dates give larger numbers. When no threshold is given,
                        // 20000101 is used.
                        int tableFinancialYearFromDate = 0;
                        try
                        {
                            if (fromFinancialYearDate != null)
                            {
                                inputFinancialYearFromDate = Convert.ToInt32(fromFinancialYearDate.Replace("-", ""));
                            }
                            else
                            {
                                inputFinancialYearFromDate = 20000101;
                            }

                            tableFinancialYearFromDate = Convert.ToInt32(row["FromDate"].ToString().Replace("-", ""));
                        }
                        catch (Exception ex)
                        {
                            // A value that fails to parse stays 0. A bad threshold therefore lets
                            // every year pass, while a year whose FromDate cannot be parsed is
                            // skipped unless the threshold is also 0.
                            LogService.WriteToEventLog("FromFinancialYearDate is not in correct format. Should be in format yyyy-mm-dd i.e. 2019-01-01");
                            LogService.WriteToErrorLog(ex);
                        }

                        if (tableFinancialYearFromDate >= inputFinancialYearFromDate)
                        {                            
                            string financialYearId = row["Id"].ToString();
                            LogService.WriteToDebugLog("Starting to retrive vouchers for financial year: " + tableFinancialYearFromDate.ToString());
                            // Each year gets its own full RequestData run, including paging and
                            // per-record detail requests. The row limit applies per year, not
                            // across all years.
                            DataTable dataTable1 = RequestData(apiMetaData, dateTimeLastModified, FirstXRows, financialYearId, onlyListFields);
                            // The tables have no primary key, so Merge appends the year's rows and
                            // adds any columns the earlier years lacked.
                            mainTableMergedFinancialYears.Merge(dataTable1);                            

                            // Over each voucher row.
                            foreach (SubTable subTable in pluginMetaData.GetAPIMetaData(apiName).SubTables)
                            {
                                // Only the VoucherRows sub table is split out for vouchers; any
                                // other sub table in the entry is ignored here.
                                if (subTable.SubTableName == "VoucherRows")
                                {
                                    // Child rows are parsed from this year's voucher table before
                                    // the next year is fetched, then appended to the combined
                                    // VoucherRows table.
                                    DataTable dataTable2 = RequestSubTableData(dataTable1, subTable, allColAsString);
                                    subTableMergedFinancialYears.Merge(dataTable2);                                    
                                }
                            }
                        }
                    }

                    dataSet.Tables.Add(mainTableMergedFinancialYears);
                    dataSet.Tables.Add(subTableMergedFinancialYears);
                }
                else
                {
                    // Every other API gets one RequestData run, then one table per configured sub
                    // table, each built from the main table's nested array column.
                    if (apiName != "vouchers")
                    {
                        DataTable dataTable1 = RequestData(apiMetaData, dateTimeLastModified, FirstXRows, null, onlyListFields);
                        dataSet.Tables.Add(dataTable1);

                        // Over each table generate subtables 
                        foreach (SubTable subTable in apiMetaData.SubTables)
                        {
                            DataTable dataTable2 = RequestSubTableData(dataTable1, subTable, allColAsString);
                            dataSet.Tables.Add(dataTable2);
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                throw new Exception("FortnoxPlugin ExecuteCommand APIName: " + apiName + " " + ex.Message + " " + ex.InnerException);
            }

            CommandDataPackage commandDataPackage = new CommandDataPackage();
            commandDataPackage.JobCommand = JobCommand;
            commandDataPackage.Job = Job;
            commandDataPackage.JobClient = JobClient;
            commandDataPackage.DataSet = dataSet;
            return commandDataPackage;
        }


        public static PluginMetaData LoadPluginMetaData()
        {
            // The file sits in the plugin assembly's folder, at the same path that
            // PluginMetaData.GeneratePluginJsonFile writes.
            string jsonFilePath = PluginHelpers.AssemblyDirectory + "\\FortnoxPlugin.json"; // Local File Location in the plugin folder
            if (File.Exists(jsonFilePath))
            {
                var jsonText = File.ReadAllText(jsonFilePath);
                PluginMetaData pluginMetaData = JsonConvert.DeserializeObject<PluginMetaData>(jsonText);
                return pluginMetaData;
            }
            else
            {
                throw new Exception("FortnoxPlugin PluginMetaData Cannot load Plugin Metadata. Plugin json definition file can not be found in plugin-folder.");
            }
        }

        /// <summary>
        /// Returns one table for an API. The result is either the list rows from all pages, or,
        /// unless DoNotLoopRecords or OnlyListFields is set, one row per record built from a detail
        /// request for each listed row. GetFinancialYearId and LastModified become query parameters
        /// only when they are set. GetFirstXRows caps both the pages read and the detail rows
        /// built.
        /// </summary>
        private DataTable RequestData(APIMetaData APIMetaData, string LastModified, int GetFirstXRows, string GetFinancialYearId, bool OnlyListFields)
        {
            bool storeAsString = false;
            LogService.WriteToDebugLog("FortnoxPlugin RequestData started api: " + APIMetaData.APIName);
            // dataTable collects the list pages; dataTableSub collects the detail rows when
            // records are looped.
            DataTable dataTable = new DataTable();
            DataTable dataTableSub = new DataTable();

            // One client serves every request in this call. Its base URL comes from the field that
            // ExecuteCommand filled.
            var restClient = new ThrottledRestClient(120);
            restClient.BaseUrl = new System.Uri(baseApiUrl);

            // The resource is the API name plus a slash, resolved against the base URL, for
            // example "vouchers/".
            string pluralObjectName = APIMetaData.APIName + "/";
            RestRequest request1 = new RestRequest(pluralObjectName, Method.GET);
            if (GetFinancialYearId != null) { request1.AddParameter("financialyear", GetFinancialYearId); } // Set Parameter Financial Year if apimetadata set it
            if (LastModified != null && LastModified != "") { request1.AddParameter("lastmodified", LastModified); }  // Set Parameter LastModified if apimetadata set it
            request1.AddHeader("Access-Token", accessToken);
            request1.AddHeader("client-secret", clientSecret);
            request1.AddHeader("content-type", "application/json");
            request1.AddHeader("Accept", "application/json");

            string jSonData = "";
            LogService.WriteToDebugLog("FortnoxPlugin RequestData request-level1 webapi request starting: " + APIMetaData.APIName);
            try
            {
                // RestSharp returns HTTP error replies as content rather than throwing, so they
                // are caught by the ErrorInformation check below.
                jSonData = restClient.Execute(request1).Content;
            }
            catch (Exception ex)
            {
                LogService.WriteToDebugLog("FortnoxPlugin RequestData request-level1 failed with exception " + ex.Message);
                throw new Exception("FortnoxPlugin RequestData REQUEST 1 APIName: " + APIMetaData.APIName + " " + jSonData + " " + ex.Message + " " + ex.InnerException);
            }


            // Request 1 : Reuqest single page to see if error is returned or how many pages that exists
            var firstPage = JObject.Parse(jSonData);
            // Any reply with ErrorInformation ends the request with an exception carrying its
            // text; the request is not retried.
            JToken errorToken = firstPage.SelectToken("ErrorInformation");
            if (errorToken != null)
            {
                string errorMessage = "";
                foreach (JToken t in errorToken.Children())
                {
                    string s = (string)t;
                    errorMessage = errorMessage + " " + s;
                }
                LogService.WriteToDebugLog("FortnoxPlugin RequestData request-level1 request-level1 error: " + APIMetaData.APIName + " " + errorMessage);
                throw new Exception("FortnoxPlugin RequestData APIName: " + APIMetaData.APIName + " " + errorMessage);
            }


            // Here we have to check wether we can get metainformation or not. 
            JToken metaInformationToken = firstPage.SelectToken("MetaInformation");
            // Main lookup is MetaInformation TotalPages, if faild we look if one can convert a simple json array of objects and exit the code
            if (metaInformationToken == null && APIMetaData.UsePaging == false)
            {
                // When the API is configured without paging and the reply has no MetaInformation,
                // the array named by NameTypePlural is the whole result. No detail requests are
                // made, and the row limit is not applied.
                JToken arrayToken = firstPage.SelectToken(APIMetaData.NameTypePlural);
                DataTable mergedMainTable = JsonConvert.DeserializeObject<DataTable>(arrayToken.ToString(), settings);// populates the dataset
                mergedMainTable.TableName = APIMetaData.MainTableName;
                LogService.WriteToDebugLog("FortnoxPlugin RequestData - Simple API retrived data ok. Api: " + APIMetaData.APIName);
                return mergedMainTable;


            }
            else // main lookup
            {
                // When paging is on, or MetaInformation is present, the reply must carry
                // MetaInformation.@TotalPages, or this cast fails.
                int totalPages = (int)firstPage.SelectToken("MetaInformation.@TotalPages");
                // The page limit is derived from the row limit at 100 rows per page, and the
                // integer division already rounds up. A limit of 250 gives (250+99)/100 = 3, so
                // the loop stops after page 3; the default of 999999999 gives 10000000.
                decimal totalPagesDecimal = Math.Ceiling((decimal)((GetFirstXRows + 99) / 100));
                LogService.WriteToDebugLog("FortnoxPlugin RequestData request-level1 api: " + APIMetaData.APIName + " contains " + totalPages.ToString() + " pages of data.");
                // Request 2 : Merge all the pages together results together after the first request.
                for (int page = 1; page <= totalPages; page++)
                {
                    // Pages are fetched starting from 1 again, so page 1 is requested twice. The
                    // first reply only supplied errors and the page count.
                    LogService.WriteToDebugLog("FortnoxPlugin RequestData " + APIMetaData.APIName + " - Execute request-level2. Page: " + page.ToString());
                    // Request   
                    RestRequest request2 = new RestRequest(pluralObjectName, Method.GET);
                    if (LastModified != null && LastModified != "") { request2.AddParameter("lastmodified", LastModified); } // the API can recieve requests without Last Modified DateTime. They will produc eall the data though.
                    if (GetFinancialYearId != null) { request2.AddParameter("financialyear", GetFinancialYearId); }// Set Parameter Financial Year if apimetadata set it
                    // The other parameters match the first request, so every page uses the same
                    // filter.
                    request2.AddParameter("page", page.ToString());
                    request2.AddHeader("Access-Token", accessToken);
                    request2.AddHeader("client-secret", clientSecret);
                    request2.AddHeader("content-type", "application/json");
                    request2.AddHeader("Accept", "application/json");

                    string jsonData2 = "";

                    try
                    {
                        // A failed page request is only logged. The parse below then fails on the
                        // empty string and throws, so the command fails rather than returning
                        // incomplete data.
                        jsonData2 = restClient.Execute(request2).Content;
                    }
                    catch (Exception ex)
                    {
                        LogService.WriteToDebugLog("FortnoxPlugin RequestData - Execute request-level2. Error: " + APIMetaData.APIName + " " + jsonData2 + ex.Message);
                        LogService.WriteToErrorLog(ex);
                    }

                    try
                    {
                        // Merge Table page 1,2,3 to a single tables.      
                        var obj = JObject.Parse(jsonData2);
                        JToken arrayToken = obj.SelectToken(APIMetaData.NameTypePlural);
                        DataTable nextPage = JsonConvert.DeserializeObject<DataTable>(arrayToken.ToString(), settings);// populates the dataset
                        // Merge appends each page and adds any columns that only later pages
                        // carry.
                        dataTable.Merge(nextPage);

                    }
                    catch (Exception ex)
                    {
                        LogService.WriteToDebugLog("FortnoxPlugin RequestData - Execute request-level2. Cannot parse and merge page data: " + APIMetaData.APIName + " " + jsonData2 + " " + ex.Message + " " + ex.InnerException);
                        throw new Exception("FortnoxPlugin RequestData APIName: " + APIMetaData.APIName + " page " + page.ToString() + " " + jsonData2 + " " + ex.Message);
                    }

                    // Compares against the computed page limit. When the API has fewer pages, the
                    // loop ends on totalPages first.
                    if (page == totalPagesDecimal) // If we pass the count of records equal to GetFirstXRows, then we brake and force stiop of the loop
                    {
                        break;
                    }
                }

                // Only wanna get a list of fields from this table?
                if ((APIMetaData.DoNotLoopRecords == true) || (OnlyListFields == true))
                {
                    dataTable.TableName = APIMetaData.MainTableName;
                    return dataTable;
                }

                // Request 3" : Request data per record aka. loop every record.
                else
                {
                    // Detail rows go into a separate table whose columns are created from the
                    // properties as they first appear.
                    dataTableSub.TableName = APIMetaData.MainTableName;
                    int getFirstXRowsCounter = 0;
                    int logRecordCounter = 0;

                    LogService.WriteToDebugLog("FortnoxPlugin RequestData " + APIMetaData.APIName + " - Execute request-level3. Looping and request all data for each record");
                    foreach (DataRow row2 in dataTable.Rows)
                    {
                        // The first counter counts every listed row, including those skipped
                        // below, so the row limit counts requests, not rows kept. The second
                        // counter only spaces the progress log to every 100 rows.
                        getFirstXRowsCounter++;
                        logRecordCounter++;
                        if (logRecordCounter == 100)
                        {
                            LogService.WriteToDebugLog("FortnoxPlugin RequestData " + APIMetaData.APIName + " - Execute request-level3. Requesting row " + getFirstXRowsCounter.ToString() + " out of " + dataTable.Rows.Count.ToString());
                            logRecordCounter = 0;
                        }

                        // The text in the list row's first column becomes the resource of the
                        // detail request, so each record's address must be held in that column.
                        string lastInSequence = row2[0].ToString();
                        RestRequest request3 = new RestRequest(lastInSequence, Method.GET);
                        request3.AddHeader("Access-Token", accessToken);
                        request3.AddHeader("client-secret", clientSecret);
                        request3.AddHeader("content-type", "application/json");
                        request3.AddHeader("Accept", "application/json");
                        string jsonData3 = "";
                        try
                        {
                            jsonData3 = restClient.Execute(request3).Content;
                        }
                        catch (Exception ex)
                        {
                            LogService.WriteToDebugLog("FortnoxPlugin RequestData - Execute request-level3 error " + APIMetaData.APIName + " " + ex.Message + " " + ex.InnerException);
                            LogService.WriteToErrorLog(ex);
                        }

                        // If the detail request threw, its content is empty and this parse throws
                        // outside any handler, which ends the command.
                        JObject jObj = JObject.Parse(jsonData3);
                        IEnumerable<JProperty> properties = null;

                        try
                        {
                            // The record's fields sit under the NameTypeSingular property. A reply
                            // without it is logged and leaves properties null.
                            properties = jObj.Value<JObject>(APIMetaData.NameTypeSingular).Properties();
                        }
                        catch (Exception ex)
                        {
                            LogService.WriteToDebugLog("FortnoxPlugin RequestData - Execute request-level3 error get singular object " + APIMetaData.APIName + " " + jObj + ex.Message + " " + ex.InnerException);
                            LogService.WriteToErrorLog(ex);
                        }

                        // A record without its singular object is skipped; the remaining records are
                        // still fetched.
                        if (properties == null)
                        {
                            continue;
                        }

                        DataRow subRow = dataTableSub.NewRow();
                        foreach (var prop in properties)
                        {
                            bool dataColumnExists = false;
                            // Column names are matched exactly. A property seen for the first time
                            // adds a column, so rows added earlier hold DBNull in it.
                            foreach (DataColumn col in dataTableSub.Columns)
                            {
                                if (col.ToString() == prop.Name)
                                {
                                    dataColumnExists = true;
                                }
                            }
                            if (dataColumnExists == false)
                            {
                                if (storeAsString)
                                {
                                    dataTableSub.Columns.Add(prop.Name, typeof(string));
                                }
                                else
                                {
                                    // A column added without a type is a string column. Each
                                    // property value, nested arrays included, is therefore stored
                                    // as text, which RequestSubTableData later parses as JSON.
                                    dataTableSub.Columns.Add(prop.Name);
                                }
                            }

                            subRow[prop.Name] = prop.Value;
                        }

                        dataTableSub.Rows.Add(subRow);

                        // stop the loop if we have passed the count of records equal to GetFirstXRows

                        if (getFirstXRowsCounter == GetFirstXRows)
                        {
                            // With a limit of 5, the loop stops after the fifth listed row,
                            // whether or not each of those rows produced a detail row.
                            break;
                        }

                    }

                    LogService.WriteToDebugLog("FortnoxPlugin RequestData " + APIMetaData.APIName + " - mainTable " + dataTableSub.TableName + " populated successfully with " + dataTableSub.Rows.Count.ToString() + " rows");
                    return dataTableSub;
                }

            }
        }

        /// <summary>
        /// Turns a JSON array column of the main table into a child table in two passes. The first
        /// pass builds the union of columns over every row's array, starting with InheritedColumns.
        /// The second pass copies each row's array entries into that schema and fills the inherited
        /// columns from the parent row, so child rows can be joined back to their parent.
        /// </summary>
        private DataTable RequestSubTableData(DataTable MainTable, SubTable SubTable, bool AllColAsString)
        {
            DataTable subTable = new DataTable();
            subTable.TableName = SubTable.SubTableName;
            LogService.WriteToDebugLog("FortnoxPlugin RequestSubTableData starting for subtable: " + SubTable.SubTableName);

            foreach (string col in SubTable.InheritedColumns)
            {
                // Inherited columns come first, and a DataColumn built from a name alone is a
                // string column, so they are strings whether or not AllColAsString is set.
                DataColumn dataColumn = new DataColumn(col);
                if (AllColAsString)
                {
                    dataColumn.DataType = typeof(System.String);
                }
                subTable.Columns.Add(dataColumn);
            }

            // for each row in the main table, get the subTable as DataTable, and convert it to a Datatable.
            foreach (DataRow row in MainTable.Rows) // Rows
            {
                // get Data Table from our Column that contains the sub table structure
                String pureJson = row[SubTable.ArrayColumn].ToString();
                // Empty cells, including DBNull ones, are skipped; they add neither columns nor
                // rows.
                if (pureJson == "")
                {
                    continue;
                }
                try
                {
                    // A cell that does not parse as a table fails here, and the error is logged so
                    // that row adds no columns. The second pass then parses the same cell without
                    // a handler, which ends the command.
                    DataTable mergedSubRows = (DataTable)JsonConvert.DeserializeObject(pureJson, typeof(DataTable), settings);
                    foreach (DataColumn col in mergedSubRows.Columns)
                    {
                        bool existsInSchema = false;
                        foreach (DataColumn col2 in subTable.Columns)
                        {
                            // The first row that has a column decides its type; later rows do not
                            // change it.
                            if (col2.ColumnName == col.ColumnName) { existsInSchema = true; }
                        }
                        if (existsInSchema == false)
                        {
                            // ContributionValue is always a string column, and with AllColAsString
                            // every new column is a string column.
                            if (col.ColumnName == "ContributionValue" || AllColAsString)
                            {
                                subTable.Columns.Add(new DataColumn(col.ColumnName, typeof(System.String)));
                                LogService.WriteToDebugLog("FortnoxPlugin RequestSubTableData " + SubTable.SubTableName + "  column added: " + col.ColumnName + " of type: string -(special case ContributionValue) ");
                            }
                            else
                            {
                                subTable.Columns.Add(new DataColumn(col.ColumnName, col.DataType));
                                LogService.WriteToDebugLog("FortnoxPlugin RequestSubTableData " + SubTable.SubTableName + "  column added: " + col.ColumnName + " of type: " + col.DataType.ToString());
                            }

                        }
                    }
                }
                catch (Exception ex)
                {
                    LogService.WriteToDebugLog("FortnoxPlugin RequestSubTableData " + SubTable.SubTableName + " " + ex.Message + " " + ex.InnerException);
                    LogService.WriteToErrorLog(ex);
                }
            }

            // Populate the datatable sample with a deep copy of subDataTable for each the Main Table Row
            LogService.WriteToDebugLog("FortnoxPlugin RequestSubTableData starting to populate subtable with data table " + SubTable.SubTableName);
            int rowCounter = 0;
            int logRecordCounter = 0;
            foreach (DataRow row in MainTable.Rows)
            { // for each row in main table
                rowCounter++;
                logRecordCounter++;
                if (logRecordCounter == 100)
                {
                    LogService.WriteToDebugLog("FortnoxPlugin RequestSubTableData adding row " + rowCounter.ToString() + " to subTable" + subTable.TableName + " . Total number of rows: " + subTable.Rows.Count.ToString());
                    logRecordCounter = 0;
                }
                // A DBNull cell becomes an empty string: that row has no sub rows and is skipped.
                String pureJson = row[SubTable.ArrayColumn].ToString();

                if (pureJson == "")
                {
                    continue;
                }

                //first copy the empty sub table (.clone does only create a copy of the structure)
                DataTable tempSubTable = subTable.Clone();

                //convert the json data in the cell into a datatable
                DataTable subSubTable = (DataTable)JsonConvert.DeserializeObject(pureJson, typeof(DataTable), settings);

                // manually transfer the rows to the copy of the table.
                foreach (DataRow r in subSubTable.Rows)
                {
                    // ImportRow fills the clone's columns by name. Columns that this row's array
                    // lacks stay DBNull.
                    tempSubTable.ImportRow(r);

                }

                //populate column data from tier up to the subtable
                foreach (String col in SubTable.InheritedColumns)
                {
                    // Every child row of this parent receives the parent's values. In the default
                    // settings, voucher rows receive VoucherSeries, VoucherNumber and Year this
                    // way.
                    foreach (DataRow tmpRow in tempSubTable.Rows)
                    {
                        try
                        {
                            // A parent without one of these columns throws here. The error is
                            // logged, and the child row keeps DBNull in that column.
                            tmpRow[col] = row[col];
                        }
                        catch (Exception ex)
                        {
                            LogService.WriteToDebugLog("FortnoxPlugin RequestSubTableData " + SubTable.SubTableName + " subRows[col] = row[col] Error: " + ex.Message + " " + ex.InnerException);
                            LogService.WriteToErrorLog(ex);
                        }
                    }
                }
                // A failed merge is logged and this parent's child rows are left out, while the
                // other parents' rows still go in.
                try
                {
                    // Merge the table copy with the sub table. Merge cannot be done on the original sub table structure, since the dataterable gets bound and does not allow modifications to the table.
                    subTable.Merge(tempSubTable);
                }
                catch (Exception ex)
                {
                    LogService.WriteToDebugLog("FortnoxPlugin RequestSubTableData  " + SubTable.SubTableName + " Merge RecordSubTable Error: " + ex.Message + " " + ex.InnerException);
                    LogService.WriteToErrorLog(ex);
                }
            }
            LogService.WriteToDebugLog("FortnoxPlugin RequestSubTableData finished populate subtable " + subTable.TableName + " with data. Records: " + subTable.Rows.Count.ToString());
            return subTable;
        }
    }
}
