using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

// The engine stand-in is one static world (objects, time, PlayerPrefs): tests run one at a time,
// in a fixed order, so that a run is repeatable.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Tests.ByName", "Tests")]

namespace Tests
{
    public class ByName : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections) => collections.OrderBy(c => c.DisplayName, StringComparer.Ordinal);
    }
}
