// Stand-in for the subscription web service (a licence server, which can't be had here): an HTTP
// server on 127.0.0.1. GET subscription/ always refuses: the answer is a SubscriptionInfo that is
// not active. POST logmessage/ appends the posted LogMessage, as one JSON line, to the log file.
// Usage: SubscriptionService <port> <log file>
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using SolvoVio;

namespace SubscriptionService
{
    public class SubscriptionServiceServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string logFile;

        public string Address { get; }

        public SubscriptionServiceServer(int port, string logFile)
        {
            this.logFile = logFile;
            Address = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Address);
        }

        public static void Main(string[] args)
        {
            using (SubscriptionServiceServer server = new SubscriptionServiceServer(int.Parse(args[0]), args[1]))
            {
                server.Start();
                Console.WriteLine("Subscription service stand-in at " + server.Address + ", log messages to " + args[1]);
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
                    try { Reply(listener.GetContext()); }
                    catch (HttpListenerException) { return; }
                    catch (ObjectDisposedException) { return; }
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        void Reply(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath.Trim('/');
            string answer;
            if (request.HttpMethod == "GET" && path.EndsWith("subscription"))
            {
                SubscriptionInfo refused = new SubscriptionInfo
                {
                    replystatus = "Refused",
                    replymessage = "No active subscription for subscriptionid '" + request.QueryString["subscriptionid"] + "', customerid '" + request.QueryString["customerid"] + "', customeremail '" + request.QueryString["customeremail"] + "'",
                    subscriptionid = request.QueryString["subscriptionid"],
                    customerid = request.QueryString["customerid"],
                    computername = request.QueryString["computername"],
                    username = request.QueryString["username"],
                    state = "inactive"
                };
                answer = JsonConvert.SerializeObject(refused);
            }
            else if (request.HttpMethod == "POST" && path.EndsWith("logmessage"))
            {
                string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                LogMessage message = JsonConvert.DeserializeObject<LogMessage>(body);
                File.AppendAllText(logFile, JsonConvert.SerializeObject(message) + Environment.NewLine);
                answer = "Log message recorded";
            }
            else
            {
                context.Response.StatusCode = 404;
                answer = "Not found: " + request.HttpMethod + " " + request.Url.AbsolutePath;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
