// Stand-in for the nucs.JsonSettings package (not served here): a settings object kept as a JSON
// file, with only the members this product calls.
using System.IO;
using Newtonsoft.Json;

namespace nucs.JsonSettings
{
    public abstract class JsonSettings
    {
        [JsonIgnore]
        public abstract string FileName { get; set; }

        protected JsonSettings() { }

        protected JsonSettings(string fileName)
        {
            FileName = fileName;
        }

        /// <summary>
        /// Creates the settings with their defaults and fills them from FileName when that file exists.
        /// </summary>
        public static T Load<T>() where T : JsonSettings, new()
        {
            T settings = new T();
            if (File.Exists(settings.FileName))
            {
                JsonConvert.PopulateObject(File.ReadAllText(settings.FileName), settings);
            }
            return settings;
        }

        public void Save()
        {
            string folder = Path.GetDirectoryName(FileName);
            if (folder != "")
            {
                Directory.CreateDirectory(folder);
            }
            File.WriteAllText(FileName, JsonConvert.SerializeObject(this, Formatting.Indented));
        }
    }
}
