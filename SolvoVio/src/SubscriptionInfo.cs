/*
 * Holds the subscription and customer details of a reply as plain public members with no logic;
 * callers fill and read them directly, and nothing ties the fields together or checks them.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace SolvoVio
{
    public class SubscriptionInfo
    {
        public string replystatus  { get; set; }
        public string replymessage { get; set; }
        /// <summary>
        /// Every unset DateTime member reads as DateTime.MinValue, not null, so an absent date must
        /// be checked against that value.
        /// </summary>
        public DateTime lastretrived  { get; set; }
        public string computername { get; set; }
        public string username { get; set; }
        public string subscriptionid  { get; set; }
        public DateTime activated  { get; set; }
        public DateTime created { get; set; }
        public DateTime  current_period_start { get; set; }
        public string customerid { get; set; }
        public string customer_address { get; set; }
        public string customer_city { get; set; }
        public string customer_company { get; set; }
        public string customer_firstname { get; set; }
        public string customer_lastname { get; set; }
        public string customer_phone { get; set; }
        public string customer_postalcode { get; set; }
        /// <summary>
        /// Unset flags read as false.
        /// </summary>
        public Boolean has_started { get; set; }
        public Boolean in_trial { get; set; }
        public Boolean is_cancelled { get; set; }
        public DateTime next_period_start { get; set; }
        public string plan { get; set; }
        public int plan_version { get; set; }
        /// <summary>
        /// A public field rather than a property, created empty so it starts non-null until
        /// something assigns null.
        /// </summary>
        public List<String> hosted_page_links = new List<string>();  
        public int quantity { get; set; }
        public DateTime startdate { get; set; }
        public string state { get; set; }
        public string test { get; set; }
        public DateTime trail_end_date { get; set; }
        public string plan_name { get; set; }

    }
}
