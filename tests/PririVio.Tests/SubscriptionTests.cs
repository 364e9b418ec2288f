/*
 * Tests SubscriptionClient and LogClient against a SubscriptionServiceServer on a fixed local
 * port, which only the tests that need it start. Each test begins without Subscription.dat.
 * GetSubscription answers from that file while an active entry is recent enough: six days old is
 * used, eight days old is fetched again. Otherwise it asks the service and stores the reply. When
 * the service is down it returns status Error and stores nothing. Dispose stops any server and
 * deletes the data and log files.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using SolvoVio;
using SubscriptionService;
using Xunit;

namespace PririVio.Tests
{
    /// <summary>
    /// The subscription client against the stand-in at the address in App.config; the cached
    /// Subscription.dat lies beside SubscriptionClient.dll.
    /// </summary>
    public class SubscriptionTests : IDisposable
    {
        // Made once, before any request (SubscriptionTests run first): under Mono, in the test's own
        // AppDomain, the first request whose address RestSharp encodes through System.Web drops the
        // appSettings of App.config for the rest of the run.
        static readonly SubscriptionClient.SubscriptionClient client = new SubscriptionClient.SubscriptionClient();
        static readonly SubscriptionClient.LogClient logClient = new SubscriptionClient.LogClient();
        readonly string dataFile = Path.Combine(SubscriptionClient.Helpers.AssemblyDirectory, "Subscription.dat");
        /// <summary>
        /// The server writes each received log message here as one JSON line. Path.GetTempFileName
        /// creates a new empty file for each test.
        /// </summary>
        readonly string logFile = Path.GetTempFileName();
        SubscriptionServiceServer server;

        public SubscriptionTests()
        {
            // GetSubscription prefers the cached file, so every test must start without one.
            File.Delete(dataFile);
        }

        void StartService()
        {
            // The port is fixed rather than free, because the client takes its address from
            // App.config.
            server = new SubscriptionServiceServer(18766, logFile);
            server.Start();
        }

        static SubscriptionInfo Get()
        {
            // Every test asks with the same arguments, so results differ only by the file's and
            // the service's state.
            return client.GetSubscription("sub-1", "cust-1", "it@example.com", "pc-1", "anna");
        }

        public void Dispose()
        {
            server?.Dispose();
            File.Delete(dataFile);
            File.Delete(logFile);
        }

        [Fact]
        public void RefusedSubscriptionIsStoredEncrypted()
        {
            StartService();
            SubscriptionInfo subscription = Get();

            Assert.Equal("Refused", subscription.replystatus);
            Assert.Contains("sub-1", subscription.replymessage);
            Assert.NotEqual("active", subscription.state);
            // The raw file must not contain the status text, yet GetSubscriptionFromFile reads it
            // back. The stored time is that of the call.
            Assert.DoesNotContain("Refused", File.ReadAllText(dataFile));
            SubscriptionInfo stored = client.GetSubscriptionFromFile();
            Assert.Equal("Refused", stored.replystatus);
            Assert.True(DateTime.Now - stored.lastretrived < TimeSpan.FromMinutes(1));
        }

        [Fact]
        public void LogMessageIsRecorded()
        {
            StartService();
            string answer = logClient.SendLogMessage(new LogMessage { CustomerId = "cust-1", Message = "Job done", NoOfUnits = 3 });

            Assert.Equal("Log message recorded", answer);
            LogMessage recorded = JsonConvert.DeserializeObject<LogMessage>(File.ReadAllLines(logFile).Single());
            Assert.Equal("cust-1", recorded.CustomerId);
            Assert.Equal("Job done", recorded.Message);
            Assert.Equal(3, recorded.NoOfUnits);
        }

        [Fact]
        public void FreshActiveFileIsUsedWithoutACall()
        {
            // The entry is active and six days old, so it is answered from the file and the status
            // stays Stored although the service would refuse.
            client.SaveSubscriptionToFile(new SubscriptionInfo { state = "active", replystatus = "Stored", lastretrived = DateTime.Now.AddDays(-6) }, dataFile);
            StartService();

            Assert.Equal("Stored", Get().replystatus);
        }

        [Fact]
        public void OldActiveFileIsAskedForAgain()
        {
            // At eight days old the service is asked again, and its Refused reply replaces the
            // stored entry.
            client.SaveSubscriptionToFile(new SubscriptionInfo { state = "active", replystatus = "Stored", lastretrived = DateTime.Now.AddDays(-8) }, dataFile);
            StartService();

            Assert.Equal("Refused", Get().replystatus);
            Assert.Equal("Refused", client.GetSubscriptionFromFile().replystatus);
        }

        [Fact]
        public void ServiceDownGivesErrorAndStoresNothing()
        {
            // No server is started here, so the request fails.
            Assert.Equal("Error", Get().replystatus);
            Assert.False(File.Exists(dataFile));
        }

        [Fact]
        public void WholeSubscriptionSurvivesTheEncryptedFile()
        {
            SubscriptionInfo subscription = new SubscriptionInfo { subscriptionid = "sub-1", customer_company = "Alfa AB", plan = "plan-fcM03", quantity = 3, has_started = true, startdate = new DateTime(2026, 1, 2) };
            // Two hundred links make the saved content long. Comparing the JSON of both sides
            // checks every field after the round trip.
            subscription.hosted_page_links.AddRange(Enumerable.Range(1, 200).Select(i => "https://example.com/pages/" + i));
            client.SaveSubscriptionToFile(subscription, dataFile);

            Assert.Equal(JsonConvert.SerializeObject(subscription), JsonConvert.SerializeObject(client.GetSubscriptionFromFile(dataFile)));
        }
    }
}
