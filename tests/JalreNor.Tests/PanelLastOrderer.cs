using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("JalreNor.Tests.PanelLastOrderer", "JalreNor.Tests")]

namespace JalreNor.Tests
{
    /// <summary>
    /// Tests that run the app in the test process; its panel keeps working in the background
    /// (setup's discovery, for one), so they run alone and after all others.
    /// </summary>
    [CollectionDefinition("Panel", DisableParallelization = true)]
    public class PanelCollection
    {
    }

    public class PanelLastOrderer : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return testCollections.OrderBy(c => c.DisplayName.Contains("Panel")).ThenBy(c => c.DisplayName);
        }
    }
}
