/*
 * Runs the Fortnox plugin against the local API server and checks the results: whole jobs through
 * PluginService into an xlsx workbook, paging and row caps, invoices with no row list, the
 * JSON-to-DataTable converter, a refused token, and generation of the plugin's settings file. The
 * helpers build a job whose single client carries the access token and whose output is
 * Fortnox.xlsx under the test folder, run each command in order, and read one sheet column by its
 * header.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using FortnoxPlugin;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PririVio;
using Xunit;

namespace PririVio.Tests
{
    public class FortnoxPluginTests : FortnoxApiStandIn
    {
        /// <summary>
        /// The API name goes in twice, as CommandName and as the GetApiName parameter. Any extra
        /// parameters are added after it.
        /// </summary>
        static JobCommand Command(string apiName, params CommandParameter[] parameters)
        {
            JobCommand command = new JobCommand { CommandName = apiName, PluginName = "FortnoxPlugin" };
            command.CommandParameters.Add(new CommandParameter("GetApiName", apiName));
            command.CommandParameters.AddRange(parameters);
            return command;
        }

        /// <summary>
        /// TargetType and FileName sit in the job's parameters and the token sits in the client's,
        /// so each is found through the command, then client, then job lookup order.
        /// </summary>
        Job SpreadsheetJob(string accessToken, params JobCommand[] commands)
        {
            Job job = new Job { JobId = "556677-8899", JobName = "Alfa AB" };
            job.JobParameters.Add(new CommandParameter("TargetType", "Spreadsheet"));
            job.JobParameters.Add(new CommandParameter("FileName", Path.Combine(Folder, "out", "Fortnox.xlsx")));
            job.JobClients.Add(new JobClient { ClientId = "556677-8899", ClientName = "Alfa AB" });
            job.JobClients[0].ClientParameters.Add(new CommandParameter("AccessToken", accessToken));
            job.JobCommands.AddRange(commands);
            return job;
        }

        /// <summary>
        /// Before running anything, this asserts that loading finds exactly one plugin. Commands
        /// then run in list order, all against the first client.
        /// </summary>
        static void Run(Job job)
        {
            PluginService pluginService = new PluginService();
            Assert.Equal(new[] { "FortnoxPlugin" }, pluginService.LoadPlugins());
            foreach (JobCommand command in job.JobCommands)
            {
                pluginService.ExecuteCommand(command, job, job.JobClients[0]);
            }
        }

        /// <summary>
        /// Finds the header in row 1 by exact text and returns the used cells below it as strings.
        /// Empty cells are skipped, so positions in two returned columns may not line up.
        /// </summary>
        static string[] Column(IXLWorksheet sheet, string header)
        {
            IXLCell headerCell = sheet.Row(1).CellsUsed().First(c => c.GetString() == header);
            return sheet.Column(headerCell.Address.ColumnNumber).CellsUsed().Skip(1).Select(c => c.GetString()).ToArray();
        }

        [Fact]
        public void JobCommandsRunThroughThePluginIntoTheWorkbook()
        {
            Job job = SpreadsheetJob("token-1", Command("invoices"), Command("vouchers", new CommandParameter("FromFinancialYearDate", "2023-01-01")));
            // A file named native.dll that is not a .NET assembly is placed beside the plugins for
            // this run. Run's assertion that only FortnoxPlugin loads shows the file is passed
            // over, and finally removes it so other tests never see it.
            string nativeLibrary = Path.Combine(PluginHelpers.AssemblyDirectory, "native.dll");
            File.WriteAllBytes(nativeLibrary, new byte[] { 0x7F, (byte)'E', (byte)'L', (byte)'F' });
            try { Run(job); }
            finally { File.Delete(nativeLibrary); }

            using (XLWorkbook workbook = new XLWorkbook(Path.Combine(Folder, "out", "Fortnox.xlsx")))
            {
                // Each command adds its main table and then its sub-table as sheets, in command
                // order.
                Assert.Equal(new[] { "Invoices", "InvoiceRows", "Vouchers", "VoucherRows" }, workbook.Worksheets.Select(w => w.Name).ToArray());
                IXLWorksheet invoiceRows = workbook.Worksheet("InvoiceRows");
                Assert.Equal("DocumentNumber", invoiceRows.Cell(1, 1).GetString());
                // Rows from all invoices share one sheet, so a document number repeats once per
                // row: two rows for 101 and one for 102.
                Assert.Equal(new[] { "101", "101", "102" }, Column(invoiceRows, "DocumentNumber"));
                Assert.Equal(new[] { "1000", "250.5", "99" }, Column(invoiceRows, "Price"));
                Assert.Equal(new[] { "new1", "new2" }, Column(workbook.Worksheet("Vouchers"), "Description"));
                IXLWorksheet voucherRows = workbook.Worksheet("VoucherRows");
                Assert.Equal(new[] { "A", "A", "B" }, Column(voucherRows, "VoucherSeries"));
                Assert.Equal(new[] { "1930", "3001", "1510" }, Column(voucherRows, "Account"));
            }
        }

        [Fact]
        public void PagesAreMergedAndFirstRowsCapTheDetails()
        {
            // Data parses the file afresh, so the 150 customers are added to a copy that must be
            // written back before the plugin calls the server.
            JObject data = Data;
            JArray customers = (JArray)data["Resources"]["customers"]["Records"];
            for (int i = 1; i <= 150; i++) { customers.Add(new JObject(new JProperty("CustomerNumber", i.ToString()), new JProperty("Name", "Customer " + i))); }
            File.WriteAllText(DataFile, data.ToString());
            Job job = SpreadsheetJob("token-1");
            Fortnox.FortnoxPlugin plugin = new Fortnox.FortnoxPlugin();

            // OnlyListFields with an empty GetFirstXRows fetches the whole list. Getting 150 rows
            // means every page was gathered, and the list's @url field comes first as a column.
            DataTable list = plugin.ExecuteCommand(Command("customers", new CommandParameter("OnlyListFields", "true"), new CommandParameter("GetFirstXRows", "")), job, job.JobClients[0]).DataSet.Tables[0];
            Assert.Equal(150, list.Rows.Count);
            Assert.Equal("@url", list.Columns[0].ColumnName);
            Assert.Equal("150", list.Rows[149]["CustomerNumber"]);

            // Without OnlyListFields each record is fetched in detail, and a GetFirstXRows of 2
            // limits that to the first two records, in a table named Customers.
            DataTable details = plugin.ExecuteCommand(Command("customers", new CommandParameter("GetFirstXRows", "2")), job, job.JobClients[0]).DataSet.Tables[0];
            Assert.Equal("Customers", details.TableName);
            Assert.Equal(new[] { "Customer 1", "Customer 2" }, details.Rows.Cast<DataRow>().Select(r => r["Name"]).ToArray());
        }

        [Fact]
        public void RecordWithoutRowsLeavesTheOtherRecordsRows()
        {
            // The first invoice loses its row list. The result must still hold both invoices, plus
            // the single row of the other invoice.
            JObject data = Data;
            ((JObject)data["Resources"]["invoices"]["Records"][0]).Remove("InvoiceRows");
            File.WriteAllText(DataFile, data.ToString());
            Job job = SpreadsheetJob("token-1");

            DataSet dataSet = new Fortnox.FortnoxPlugin().ExecuteCommand(Command("invoices"), job, job.JobClients[0]).DataSet;
            Assert.Equal(2, dataSet.Tables["Invoices"].Rows.Count);
            Assert.Equal(new[] { "A3" }, dataSet.Tables["InvoiceRows"].Rows.Cast<DataRow>().Select(r => r["ArticleNumber"]).ToArray());
        }

        [Fact]
        public void ConverterKeepsNestedJsonAndAddsColumnsOfLaterRows()
        {
            // The converter takes its columns from the first record and appends new names from
            // later ones. A nested array stays as JSON text, 2.5 becomes a decimal, and a value
            // that is missing or null in a row becomes DBNull.
            JsonSerializerSettings settings = new JsonSerializerSettings();
            settings.Converters.Add(new CustomDataTableConverter());
            DataTable table = JsonConvert.DeserializeObject<DataTable>("[{\"@url\":\"u1\",\"Total\":1,\"Rows\":[{\"A\":1}]},{\"@url\":\"u2\",\"Total\":2.5,\"Note\":null,\"Paid\":true}]", settings);

            Assert.Equal(new[] { "@url", "Total", "Rows", "Note", "Paid" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray());
            Assert.Equal(2.5m, table.Rows[1]["Total"]);
            Assert.Equal("[{\"A\":1}]", table.Rows[0]["Rows"]);
            Assert.Equal(DBNull.Value, table.Rows[0]["Paid"]);
            Assert.Equal(DBNull.Value, table.Rows[1]["Note"]);
            Assert.Equal(true, table.Rows[1]["Paid"]);
        }

        [Fact]
        public void RefusedTokenIsLoggedAndNoFileIsWritten()
        {
            // The server refuses this token. The run must not throw; it leaves an entry in
            // ErrorLog.txt in the data folder and writes no workbook.
            Run(SpreadsheetJob("stolen-token", Command("invoices")));

            Assert.False(File.Exists(Path.Combine(Folder, "out", "Fortnox.xlsx")));
            Assert.Contains("Invalid access token", File.ReadAllText(Path.Combine(Folder, "ErrorLog.txt")));
        }

        [Fact]
        public void PluginJsonFileIsGeneratedForKnownPluginsOnly()
        {
            PluginService pluginService = new PluginService();
            pluginService.LoadPlugins();
            // Plugins are loaded first, then the settings file written by the base constructor is
            // deleted, so generation has to create it from nothing.
            File.Delete(Path.Combine(PluginHelpers.AssemblyDirectory, "FortnoxPlugin.json"));

            // A known plugin gets a path naming its file and an unknown one gets null. The
            // regenerated file holds the default API address, not the test server's, and lists
            // InvoiceRows as the sub-table of invoices.
            Assert.Contains("FortnoxPlugin.json", pluginService.GeneratePluginJsonFile("FortnoxPlugin"));
            Assert.Null(pluginService.GeneratePluginJsonFile("OtherPlugin"));
            PluginMetaData metaData = Fortnox.FortnoxPlugin.LoadPluginMetaData();
            Assert.Equal("https://api.fortnox.se/3/", metaData.APIURL);
            Assert.Equal(new[] { "InvoiceRows" }, metaData.GetAPIMetaData("invoices").SubTables.Select(s => s.SubTableName).ToArray());
        }
    }
}
