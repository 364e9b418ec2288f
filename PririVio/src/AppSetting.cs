/*
 * Defines the general application settings that the JSON settings library reads from and writes to
 * AppSettings.json in the data folder. The flags are kept as strings here, and the static
 * AppSettings loader turns them into booleans.
 */
using System.ComponentModel;
using nucs.JsonSettings;

namespace PririVio
{
    public class AppSetting : JsonSettings
    {
        [Description("SubscriptionId")]
        public string SubscriptionId { get; set; }

        [Description("CustomerId")]
        public string CustomerId { get; set; }

        [Description("CustomerEmail")]
        public string CustomerEmail { get; set; }

        [Description("DebugMode")]
        public string DebugMode { get; set; }

        /// <summary>
        /// RefreshInterval is the only numeric setting and is stored in the file as an integer.
        /// </summary>
        [Description("RefreshInterval")]
        public int RefreshInterval { get; set; }

        [Description("DevelopmentMode")]
        public string DevelopmentMode { get; set; }

        [Description("ApplicationName")]
        public string ApplicationName { get; set; }

        public override string FileName { get; set; } = StaticHelpers.TalveTorDataFolder+"\\AppSettings.json";

        public AppSetting(){ }
        public AppSetting(string fileName) : base(fileName) { }

        public string GetConnectionStringSetting(string DatabaseAlias)
        {
            return "";
        }

    }
}
