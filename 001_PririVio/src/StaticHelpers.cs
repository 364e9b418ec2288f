using System;
using System.IO;
using System.Reflection;

namespace PririVio
{
    public static class StaticHelpers
    {
        /// <summary>
        /// The data folder shared by the program and the service: settings, connections, clients,
        /// job files and logs.
        /// </summary>
        public static string TalveTorDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TalveTor");

        /// <summary>
        /// The folder of PririVio.dll, where the plugins lie.
        /// </summary>
        public static string AssemblyDirectory
        {
            get
            {
                string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(codeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }

        public static void CreateDataDirectoryIfNotExists(string Folder)
        {
            if (!Directory.Exists(Folder))
            {
                Directory.CreateDirectory(Folder);
            }
        }

        public static string Left(string Text, int Length)
        {
            return Text.Substring(0, Math.Min(Length, Text.Length));
        }
    }
}
