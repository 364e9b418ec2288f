/*
 * Checks AppSettings saving and loading in the test's data folder, and how AppConnection builds
 * its connection string. Connections come from AppConnections.json and are looked up by exact
 * alias. The connection string adds the instance after a backslash and includes a timeout only
 * above fifteen. An unparsable timeout is written to ErrorLog.txt instead of throwing.
 */
using System.IO;
using PririVio;
using Xunit;

namespace PririVio.Tests
{
    public class SettingsTests : DataFolder
    {
        [Fact]
        public void SettingsAndConnectionsSurviveSaveAndLoad()
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, "AppConnections.json"),
                "{\"ConnectionList\":[{\"DatabaseAlias\":\"Main\",\"ServerName\":\"db01\",\"InitialCatalog\":\"Fortnox\",\"UserID\":\"u\",\"Password\":\"p\"}]}");
            // The first load reads the connections file. The settings are then changed, saved and
            // cleared before the second load, so the asserts see only what came back from disk.
            AppSettings.LoadAppSettings();
            AppSettings.CustomerId = "C-1";
            AppSettings.DebugMode = true;
            AppSettings.RefreshInterval = 30;
            AppSettings.SaveAppSettings();

            AppSettings.CustomerId = null;
            AppSettings.DebugMode = false;
            AppSettings.LoadAppSettings();

            Assert.Equal("C-1", AppSettings.CustomerId);
            Assert.True(AppSettings.DebugMode);
            Assert.Equal(30, AppSettings.RefreshInterval);
            Assert.Single(AppSettings.AppConnections);
            string connectionString = AppSettings.GetConnectionStringSetting("Main");
            Assert.Contains("Data Source=db01", connectionString);
            Assert.Contains("Initial Catalog=Fortnox", connectionString);
            // Alias lookup is case-sensitive: "main" finds nothing and gives null.
            Assert.Null(AppSettings.GetConnectionStringSetting("main"));
        }

        [Fact]
        public void ConnectionStringAppliesInstanceAndOnlyTimeoutsAboveFifteen()
        {
            AppConnection connection = new AppConnection { ServerName = "db01", InstanceName = "SQLEXPRESS", InitialCatalog = "Fortnox", UserID = "u", Password = "p", ConnectTimeout = "60" };
            Assert.Contains(@"Data Source=db01\SQLEXPRESS", connection.ConnectionString());
            Assert.Contains("Connect Timeout=60", connection.ConnectionString());

            // 60 was written, but 10 is left out, since only values above fifteen are included.
            connection.ConnectTimeout = "10";
            Assert.DoesNotContain("Connect Timeout", connection.ConnectionString());

            connection.ConnectTimeout = "soon";
            Assert.DoesNotContain("Connect Timeout", connection.ConnectionString());
            Assert.Contains("FormatException", File.ReadAllText(Path.Combine(Folder, "ErrorLog.txt")));

            // With no server name the result is an empty string, not a partial one.
            Assert.Equal("", new AppConnection { InitialCatalog = "Fortnox" }.ConnectionString());
        }
    }
}
