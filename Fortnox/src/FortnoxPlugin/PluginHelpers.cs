using System;
using System.IO;

namespace FortnoxPlugin
{
    public static class PluginHelpers
    {
        /// <summary>
        /// The folder of FortnoxPlugin.dll, where FortnoxPlugin.json lies.
        /// </summary>
        public static string AssemblyDirectory => Path.GetDirectoryName(new Uri(typeof(PluginHelpers).Assembly.CodeBase).LocalPath);
    }
}
