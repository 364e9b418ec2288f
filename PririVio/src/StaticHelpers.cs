using System;
using System.IO;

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
        public static string AssemblyDirectory => Path.GetDirectoryName(new Uri(typeof(StaticHelpers).Assembly.CodeBase).LocalPath);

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
