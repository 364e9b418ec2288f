/*
 * Wraps a RestSharp client bound to one base address, adding JSON headers to requests and
 * executing them so that callers get only the response body.
 */
using System;
using System.Configuration;
using System.Linq;
using RestSharp;

namespace SubscriptionClient
{
    public class ValrotraRestClient
    {
        RestClient restClient;

        public ValrotraRestClient()
        {
            // The SubscriptionServiceUrl app setting takes precedence; the built-in address is
            // used only when that key is absent.
            restClient = new RestClient(ConfigurationManager.AppSettings["SubscriptionServiceUrl"] ?? "http://subscriptionservice.example/api/");            
        }

        public string Execute(RestRequest RestRequest)
        {
            string result = "";
            try
            {
                result = restClient.Execute(RestRequest).Content;
            }
            catch (Exception)
            {
                throw new Exception("SubscriptionClient RestClient Execute: Cannot get content from REST request.");
            }

            return result;
        }

        public RestRequest CreateRequest(RestRequest RestRequest)
        {
            // Both headers declare JSON, and the same request object is returned so that calls can
            // be nested.
            RestRequest.AddHeader("content-type", "application/json");
            RestRequest.AddHeader("Accept", "application/json");
            return RestRequest;
        }
    }
}
