/*
 * Bundles five string identifiers for a subscription request; no logic, and each starts as null.
 */
using System;
using System.Web;

namespace SolvoVio
{
    public class SubscriptionReqest
    {
        public String SubscriptionId { get; set; }
        public String CustomerId { get; set; }
        public String CustomerEmail { get; set; }
        public String ComputerName { get; set; }
        public String UserName { get; set; }
    }
}
