using System.IO;
using Newtonsoft.Json;

namespace PririVio
{
    /// <summary>
    /// Reads and writes the saved jobs, one .ccjob file per job in the data folder.
    /// </summary>
    public class JobService
    {
        /// <summary>
        /// A data folder that does not exist yet holds no jobs.
        /// </summary>
        public Jobs LoadJobsFromDisk()
        {
            if (!Directory.Exists(StaticHelpers.TalveTorDataFolder))
            {
                return new Jobs();
            }
            return ClientHelper.LoadAppJobsFromDisk(StaticHelpers.TalveTorDataFolder);
        }

        public void SaveJobToDisk(Job Job)
        {
            StaticHelpers.CreateDataDirectoryIfNotExists(StaticHelpers.TalveTorDataFolder);
            string json = JsonConvert.SerializeObject(Job, Formatting.Indented);
            File.WriteAllText(StaticHelpers.TalveTorDataFolder + "\\" + Job.JobId + ".ccjob", json);
        }
    }
}
