using System;
using System.IO;
using System.Reflection;

namespace FortnoxPlugin
{
    public static class PluginHelpers
    {
        /// <summary>
        /// The folder of FortnoxPlugin.dll, where FortnoxPlugin.json lies.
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
    }
}
