using System;
using System.IO;
using PririVio;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PririVio.Tests
{
    /// <summary>
    /// Points the data folder at a new temporary folder for each test.
    /// </summary>
    public abstract class DataFolder : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "talvetor-" + Guid.NewGuid().ToString("N"));

        protected DataFolder()
        {
            StaticHelpers.TalveTorDataFolder = Folder;
            AppSettings.DebugMode = false;
        }

        public virtual void Dispose()
        {
            if (Directory.Exists(Folder)) { Directory.Delete(Folder, true); }
        }
    }
}
