/*
 * Gets subscription details for this install, either from an encrypted Subscription.dat file
 * beside the assembly or from the subscription service. GetSubscription chooses between them: it
 * reuses a cached record while that record is recent and active, and otherwise queries the service
 * through GetAndStoreSubscriptionInfo, which stamps the retrieval time and rewrites the file.
 * SaveSubscriptionToFile writes the record as JSON encrypted with the longps passphrase, and
 * GetSubscriptionFromFile reads it back with the same passphrase. Service failures come back as a
 * SubscriptionInfo whose replystatus is "Error".
 */
using System;
using System.Linq;
using System.Dynamic;
using RestSharp;
using SolvoVio;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;

namespace SubscriptionClient
{
    public class SubscriptionClient
    {        
        ValrotraRestClient restClient;
        /// <summary>
        /// Passphrase shared by the save and load paths; changing it makes existing
        /// Subscription.dat files unreadable.
        /// </summary>
        string longps = "SUBSCRIPTION_FILE_PASSPHRASE";

        public SubscriptionClient()
        {
            restClient = new ValrotraRestClient();
        }

        public SubscriptionInfo GetSubscription(string subscriptionid, string customerid, string customeremail, string computername, string username)
        {
            string mn = Environment.MachineName;
            string subdatapath = Helpers.AssemblyDirectory + "\\Subscription.dat";
            if (File.Exists(subdatapath))
            {
                // Decryption or deserialization errors from the file are not caught here and
                // propagate to the caller.
                SubscriptionInfo storedSubscription = GetSubscriptionFromFile();

                // Age of the cached record in days. A record retrieved 3 days ago with state
                // "active" is returned as is, while one 8 days old, or one in any state other than
                // "active", triggers a fresh query.
                double span = (DateTime.Now - storedSubscription.lastretrived).TotalDays;
                if (span < 7 && storedSubscription.state == "active")
                {
                    return storedSubscription;
                }
                else
                {
                    try
                    {
                        SubscriptionInfo Subscription = GetAndStoreSubscriptionInfo(subscriptionid, customerid, customeremail, computername, username);
                        return Subscription;
                    }
                    catch (Exception error)
                    {
                        SubscriptionInfo Subscription = new SubscriptionInfo();
                        Subscription.replystatus = "Error";
                        Subscription.replymessage = "Can not retrive subscription from SubscriptionService WebApi" + error.Message;
                        return Subscription;
                    }
                }
            }
            else
            {
                try
                {

                    SubscriptionInfo Subscription = GetAndStoreSubscriptionInfo(subscriptionid, customerid, customeremail, computername, username);
                    return Subscription;
                }
                catch (Exception error)
                {
                    SubscriptionInfo Subscription = new SubscriptionInfo();
                    Subscription.replystatus = "Error";
                    Subscription.replymessage = "Can not retrive subscription from SubscriptionService WebApi" + error.Message;
                    return Subscription;
                }
            }
        }

        public SubscriptionInfo GetSubscriptionFromFile()
        {
            string mn = Environment.MachineName;
            string subdatapath = Helpers.AssemblyDirectory + "\\Subscription.dat";
            SubscriptionInfo Subscription = GetSubscriptionFromFile(subdatapath);
            return Subscription;
        }

        public SubscriptionInfo GetSubscriptionFromFile(string FilePath)
        {
            // When the file is absent, a default SubscriptionInfo is returned rather than null.
            SubscriptionInfo Subscription = new SubscriptionInfo();

            if (File.Exists(FilePath))
            {
                string filecontent = File.ReadAllText(FilePath);
                // This must use the same passphrase as SaveSubscriptionToFile, because the key and
                // IV are derived from it.
                string subdata = Helpers.Decrypt(filecontent, longps);
                Subscription = JsonConvert.DeserializeObject<SubscriptionInfo>(subdata);
            }

            return Subscription;
        }

        public SubscriptionInfo GetAndStoreSubscriptionInfo(string subscriptionid, string customerid, string customeremail, string computername, string username)
        {
            try
            {
                // GetSubscriptionInfoInternal returns null on an empty response; setting
                // lastretrived then throws, and the catch below returns the Error object without
                // writing the file.
                SubscriptionInfo Subscription = GetSubscriptionInfoInternal(subscriptionid, customerid, customeremail, computername, username);
                // The timestamp is set before saving so that the stored copy carries the age
                // GetSubscription checks.
                Subscription.lastretrived = DateTime.Now;
                string subdatapath = Helpers.AssemblyDirectory + "\\Subscription.dat";
                SaveSubscriptionToFile(Subscription, subdatapath);
                return Subscription;
            }
            catch (Exception)
            {
                SubscriptionInfo Subscription = new SubscriptionInfo();
                Subscription.replystatus = "Error";
                Subscription.replymessage = "Can not retrive subscription from VALROTRA WebApi";
                return Subscription;
            }
        }

        public void SaveSubscriptionToFile(SubscriptionInfo SubscriptionInfo, string FilePath)
        {            
            // The indented JSON is encrypted as a whole and overwrites any earlier file.
            string subinfostr = JsonConvert.SerializeObject(SubscriptionInfo, Formatting.Indented);
            string encryptedsubinfostr = Helpers.Encrypt(subinfostr, longps);
            File.WriteAllText(FilePath, encryptedsubinfostr);
        }

        private SubscriptionInfo GetSubscriptionInfoInternal(string subscriptionid, string customerid, string customeremail, string computername, string username)
        {
            // All five identifiers travel as query-string parameters on a GET to subscription/.
            RestRequest request = restClient.CreateRequest(new RestRequest("subscription/", Method.GET));
            request.AddQueryParameter("subscriptionid", subscriptionid);
            request.AddQueryParameter("customerid", customerid);
            request.AddQueryParameter("customeremail", customeremail);
            request.AddQueryParameter("computername", computername);
            request.AddQueryParameter("username", username);
            
            string responseContent = restClient.Execute(request);
            
            // An empty body skips parsing and leads to the null return below.
            if (responseContent != "")
            {
                try
                {
                    // Use LINQ to JSON to deserialize the JSON-encoded response
                    JObject json = JObject.Parse(responseContent);
                    SubscriptionInfo Subscription = json.ToObject<SubscriptionInfo>();
                    
                    return Subscription;
                }
                catch (Exception error)
                {
                    // Parse or mapping failures are rethrown, with the original exception kept as
                    // the inner exception.
                    throw new Exception("SubscriptionClient GetSubscriptionInfoInternal: Cannot parse json content from REST request.", error);
                }
            }
            return null;
        }
    }
}
