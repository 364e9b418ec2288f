/*
 * Loads the application settings and the connection list once into static fields, and writes those
 * fields back on save. LoadAppSettings must run before SaveAppSettings or
 * GetConnectionStringSetting, because both use the loaded settings objects held in the private
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using settings = nucs.JsonSettings;

namespace PririVio
{
    public static class AppSettings
    {
        private static AppSetting appSettings;
        private static AppConnections appConnections;
        public static List<AppConnection> AppConnections = new List<AppConnection>();

        public static string SubscriptionId;
        public static string CustomerId;
        public static string CustomerEmail;
        public static int RefreshInterval;

        public static bool DebugMode;
        public static bool DevelopmentMode;

        public static string ApplicationName;

        public static void LoadAppSettings()
        {
            appSettings = settings::JsonSettings.Load<AppSetting>();
            SubscriptionId = appSettings.SubscriptionId;
            CustomerId = appSettings.CustomerId;
            CustomerEmail = appSettings.CustomerEmail;
            // Convert.ToBoolean maps a null string to false and accepts "True" or "False" in any
            // letter case; any other text throws a FormatException.
            DebugMode = Convert.ToBoolean(appSettings.DebugMode);
            RefreshInterval = appSettings.RefreshInterval;
            DevelopmentMode = Convert.ToBoolean(appSettings.DevelopmentMode);

            appConnections = settings::JsonSettings.Load<AppConnections>();
            // The public list and the loaded object now share one list instance, so edits made to
            // AppConnections are what SaveAppSettings writes.
            AppConnections = appConnections.ConnectionList;
        }

        public static void SaveAppSettings()
        {
            appSettings.SubscriptionId = SubscriptionId;
            appSettings.CustomerId = CustomerId;
            appSettings.CustomerEmail = CustomerEmail;
            appSettings.DebugMode = DebugMode.ToString();
            appSettings.RefreshInterval = RefreshInterval;
            appSettings.DevelopmentMode = DevelopmentMode.ToString();
            appSettings.Save();

            // Only the list held by the loaded object is saved; this assignment points the public
            // field back at that list.
            AppConnections = appConnections.ConnectionList;
            appConnections.Save();
        }

        private static void AddOrUpdateAppSettings(string key, string value)
        {
            try
            {
                var configFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var settings = configFile.AppSettings.Settings;
                if (settings[key] == null)
                {
                    settings.Add(key, value);
                }
                else
                {
                    settings[key].Value = value;
                }
                configFile.Save(ConfigurationSaveMode.Minimal);
                // Refreshing the section makes the next ConfigurationManager read return the saved
                // value instead of the cached one.
                ConfigurationManager.RefreshSection(configFile.AppSettings.SectionInformation.Name);
            }
            catch (ConfigurationErrorsException ex)
            {
                LogService.WriteToErrorLog(ex);
            }
        }

        public static string GetConnectionStringSetting(string Alias)
        {
            // Returns the connection string of the first entry whose alias matches exactly, with
            // case counting, or null when no alias matches.
            foreach (AppConnection appConnection in appConnections.ConnectionList)
            {
                if (appConnection.DatabaseAlias == Alias)
                {
                    return appConnection.ConnectionString();
                }
            }
            return null;
        }

    }
}
