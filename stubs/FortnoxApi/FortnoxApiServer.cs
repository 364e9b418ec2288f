// Stand-in for the Fortnox API (which can't be reached from here): an HTTP server on 127.0.0.1 that
// serves the records of a JSON data file, read again on every request:
//   { "AuthorizationCodes": ["code"], "AccessTokens": ["token"],
//     "Resources": { "customers": { "Singular": "Customer", "Plural": "Customers", "Records": [ {...} ] } } }
// A record's optional "LastModified" ("yyyy-MM-dd HH:mm:ss") is what the lastmodified filter reads,
// and a voucher's "Year" is the id of its financial year. Usage: FortnoxApi <port> <data file>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace FortnoxApi
{
    public class FortnoxApiServer : IDisposable
    {
        /// <summary>
        /// Pages here always hold 100 rows; the Fortnox API also uses 100 by default but takes a
        /// limit parameter to change it, which this stub ignores.
        /// </summary>
        const int PageSize = 100;
        readonly HttpListener listener = new HttpListener();
        readonly HashSet<string> issuedTokens = new HashSet<string>();
        readonly string dataFile;

        public string Address { get; }

        public FortnoxApiServer(int port, string dataFile)
        {
            this.dataFile = dataFile;
            Address = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Address);
        }

        public static void Main(string[] args)
        {
            using (FortnoxApiServer server = new FortnoxApiServer(int.Parse(args[0]), args[1]))
            {
                server.Start();
                Console.WriteLine("Fortnox API stand-in at " + server.Address + " serving " + args[1]);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    Reply(context);
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        void Reply(HttpListenerContext context)
        {
            int status = 200;
            JObject answer;
            try
            {
                answer = Answer(context.Request, ref status);
            }
            catch (Exception ex)
            {
                status = 400;
                answer = Error(ex.Message);
            }
            byte[] body = Encoding.UTF8.GetBytes(answer.ToString());
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        static JObject Error(string message)
        {
            return new JObject(new JProperty("ErrorInformation", new JObject(new JProperty("Error", 1), new JProperty("Message", message))));
        }

        JObject Answer(HttpListenerRequest request, ref int status)
        {
            JObject data = JObject.Parse(File.ReadAllText(dataFile));
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/');
            string code = request.Headers["Authorization-Code"];
            if (path[0] == "accounts" && code != null)
            {
                if (!data["AuthorizationCodes"].Values<string>().Contains(code))
                {
                    status = 401;
                    return Error("Invalid authorization code: " + code);
                }
                string token = Guid.NewGuid().ToString();
                issuedTokens.Add(token);
                return new JObject(new JProperty("Authorization", new JObject(new JProperty("AccessToken", token))));
            }

            // This stub checks only Access-Token, while the Fortnox API also requires a
            // Client-Secret header with each request.
            string accessToken = request.Headers["Access-Token"] ?? "";
            if (!issuedTokens.Contains(accessToken) && !data["AccessTokens"].Values<string>().Contains(accessToken))
            {
                status = 401;
                return Error("Invalid access token");
            }

            JObject resource = (JObject)data["Resources"][path[0]];
            if (resource == null || path.Length > 2)
            {
                status = 404;
                return Error("Unknown resource: " + request.Url.AbsolutePath);
            }
            JArray records = (JArray)resource["Records"];
            if (path.Length == 2)
            {
                int number;
                if (!int.TryParse(path[1], out number) || number < 1 || number > records.Count)
                {
                    status = 404;
                    return Error("No " + path[0] + " record " + path[1]);
                }
                // A record is found here by its 1-based place in Records, while the Fortnox API
                // finds it by the record's own number, such as a customer number.
                return new JObject(new JProperty((string)resource["Singular"], records[number - 1]));
            }
            return List(request, path[0], resource, records);
        }

        /// <summary>
        /// One page of list rows: the record's detail address as "@url", then its plain fields.
        /// </summary>
        JObject List(HttpListenerRequest request, string name, JObject resource, JArray records)
        {
            string lastModified = request.QueryString["lastmodified"];
            string financialYear = request.QueryString["financialyear"];
            List<JObject> rows = new List<JObject>();
            for (int i = 0; i < records.Count; i++)
            {
                JObject record = (JObject)records[i];
                if (lastModified != null && record["LastModified"] != null && DateTime.Parse((string)record["LastModified"]) < DateTime.Parse(lastModified)) { continue; }
                if (financialYear != null && (string)record["Year"] != financialYear) { continue; }
                JObject row = new JObject(new JProperty("@url", Address + name + "/" + (i + 1)));
                foreach (JProperty field in record.Properties().Where(p => p.Value is JValue)) { row.Add(field.Name, field.Value); }
                rows.Add(row);
            }
            int page = int.Parse(request.QueryString["page"] ?? "1");
            int totalPages = Math.Max(1, (rows.Count + PageSize - 1) / PageSize);
            JObject meta = new JObject(new JProperty("@TotalResources", rows.Count), new JProperty("@TotalPages", totalPages), new JProperty("@CurrentPage", page));
            return new JObject(new JProperty("MetaInformation", meta), new JProperty((string)resource["Plural"], new JArray(rows.Skip((page - 1) * PageSize).Take(PageSize))));
        }
    }
}
