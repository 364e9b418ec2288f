/*
 * Gives each test its own API server whose answers come from a data file kept in the test's
 * folder. Tests change what the server returns by rewriting DataFile after it has started, and
 * read the file's current content through Data. FortnoxPlugin.json beside the assemblies is
 * rewritten on each construction, so it holds the address of the latest server. Dispose stops the
 * server before the base deletes the folder that holds the file.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using FortnoxApi;
using FortnoxPlugin;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PririVio.Tests
{
    /// <summary>
    /// Starts the Fortnox API stand-in on a free port, serving a copy of fortnox-data.json, and
    /// points the plug-in's APIURL at it.
    /// </summary>
    public abstract class FortnoxApiStandIn : DataFolder
    {
        protected readonly string DataFile;
        protected readonly FortnoxApiServer Server;

        protected FortnoxApiStandIn()
        {
            Directory.CreateDirectory(Folder);
            DataFile = Path.Combine(Folder, "fortnox-data.json");
            File.Copy(Path.Combine(PluginHelpers.AssemblyDirectory, "fortnox-data.json"), DataFile);
            // Port 0 lets the system pick a free port. The listener is stopped before Server
            // starts so that the same port can be taken again.
            TcpListener port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            Server = new FortnoxApiServer(((IPEndPoint)port.LocalEndpoint).Port, DataFile);
            port.Stop();
            Server.Start();

            PluginMetaData metaData = Fortnox.FortnoxPlugin.LoadPluginMetaData();
            metaData.APIURL = Server.Address;
            File.WriteAllText(Path.Combine(PluginHelpers.AssemblyDirectory, "FortnoxPlugin.json"), JsonConvert.SerializeObject(metaData));
        }

        protected JObject Data => JObject.Parse(File.ReadAllText(DataFile));

        public override void Dispose()
        {
            Server.Dispose();
            base.Dispose();
        }
    }
}
