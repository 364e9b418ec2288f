/*
 * Checks that DBService.LoadDataToDatabase does not stop at an empty table in the package's
 * DataSet. The first table has no rows, so the test passes only if loading goes on to the second
 * table, which shows as the connection error raised for it.
 */
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using PririVio;
using Xunit;

namespace PririVio.Tests
{
    public class DatabaseTests : DataFolder
    {
        [Fact]
        public void TablesAfterAnEmptyTableAreStillLoaded()
        {
            // A port that takes a connection and closes it at once, so a connection fails quickly.
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            server.AcceptTcpClientAsync().ContinueWith(accepted => accepted.Result.Close());
            Directory.CreateDirectory(Folder);
            // ServerName gives the listener's port after a comma, so once LoadAppSettings reads
            // this file, alias Main resolves to the port that drops connections.
            File.WriteAllText(Path.Combine(Folder, "AppConnections.json"),
                "{\"ConnectionList\":[{\"DatabaseAlias\":\"Main\",\"ServerName\":\"127.0.0.1," + ((IPEndPoint)server.LocalEndpoint).Port + "\",\"InitialCatalog\":\"Fortnox\",\"UserID\":\"u\",\"Password\":\"p\"}]}");
            AppSettings.LoadAppSettings();
            DataSet dataSet = new DataSet();
            dataSet.Tables.Add("Invoices");
            DataTable invoiceRows = dataSet.Tables.Add("InvoiceRows");
            invoiceRows.Columns.Add("DocumentNumber");
            invoiceRows.Rows.Add("101");
            CommandDataPackage package = new CommandDataPackage { JobCommand = new JobCommand(), Job = new Job { DatabaseAlias = "Main" }, JobClient = new JobClient(), DataSet = dataSet };

            // Reaching the second table shows as its failed connection.
            Exception ex = Assert.Throws<Exception>(() => new DBService().LoadDataToDatabase(package, DateTime.Now));
            // The listener is stopped only after the call, so it is still accepting while the
            // second table tries to connect.
            server.Stop();
            Assert.Contains("LoadDataTableToDB Can not open database connection", ex.Message);
        }
    }
}
