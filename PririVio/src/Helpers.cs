/*
 * Provides a RestSharp client that spaces out its calls and logs failed responses, and a DataTable
 * extension that reorders columns by name.
 */
using System;
using System.Data;

using RestSharp;

namespace PririVio
{
    // Wrapper RestClient Execute for throtteling the call to API
    public class ThrottledRestClient : RestClient
    {
        readonly int _requestsPerMinute;
        /// <summary>
        /// Holds the tick count taken after the previous response; zero means no request has been
        /// made yet.
        /// </summary>
        int _lastRequestTime;

        public ThrottledRestClient(int requestsPerMinute)
        {
            _requestsPerMinute = requestsPerMinute;
        }

        public override IRestResponse Execute(IRestRequest request)
        {
            // Example: if the last response ended at tick 1000 and the current tick is 1100, delta
            // is 100 and the call sleeps 215 ms. The first call never waits.
            int timeFrame = 315;    // minimum time in ms between calls, so we dont get blocked by the API
            int ticks = Environment.TickCount;
            int delta = ticks - _lastRequestTime;
            int sleep = timeFrame - delta;
            if (sleep > 0 && _lastRequestTime != 0)
            {
                System.Threading.Thread.Sleep(sleep);
            } 
            var response = base.Execute(request);
            // The gap is measured from the end of the previous response, not from its start.
            _lastRequestTime = Environment.TickCount;
            if(!response.IsSuccessful)
            {
                if(response.ErrorMessage == null)
                {
                    response.ErrorMessage = "";
                }
                LogService.WriteToDebugLog("Helpers IRestResponse Execute Error Cannot access API du to network problem, no internet, invalid login/authentication, or error from API end-point");
                LogService.WriteToEventLog("Error: Cannot access API du to network problem, no internet, invalid login/authentication, or error from API end-point. " 
                                                + "Status description:"+response.StatusDescription + " API/resource: " + response.Request.Resource.ToString()
                                                + " Error: " + response.ErrorMessage + " Content: " + response.Content);
            }
            return response;
        }
    }

    public static class DataTableExtensions
    {
        public static void SetColumnsOrder(this DataTable table, params String[] columnNames)
        {
            int columnIndex = 0;
            foreach (var columnName in columnNames)
            {
                // Each named column moves to the next position in argument order, and columns not
                // named end up after them. A name that is not in the table makes the indexer
                // return null, and the call throws.
                table.Columns[columnName].SetOrdinal(columnIndex);
                columnIndex++;
            }
        }
    }
}
