/*
 * Posts a log message as a JSON body to the service's logmessage endpoint through the REST wrapper
 * and returns the raw response text without parsing it.
 */
using RestSharp;
using SolvoVio;
using Newtonsoft.Json;

namespace SubscriptionClient
{
    public class LogClient
    {
        ValrotraRestClient restClient;

        public LogClient()
        {
            restClient = new ValrotraRestClient();
        }

        public string SendLogMessage(LogMessage LogMessage)
        {
            RestRequest request = restClient.CreateRequest(new RestRequest("logmessage/", Method.POST));
            request.RequestFormat = DataFormat.Json;
            request.AddBody(LogMessage);
            
            string responseContent = restClient.Execute(request);
            return responseContent;
        }
    }
}
