using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PririVio;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("PririVio.Tests.SubscriptionTestsFirst", "PririVio.Tests")]

namespace PririVio.Tests
{
    /// <summary>
    /// Runs SubscriptionTests before the others (see there why).
    /// </summary>
    public class SubscriptionTestsFirst : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return testCollections.OrderBy(c => c.DisplayName.EndsWith(".SubscriptionTests") ? 0 : 1).ToList();
        }
    }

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
