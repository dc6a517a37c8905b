using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using network;
using Xunit;
using Xunit.Abstractions;

// The shared UDPserver, never stopped, and Election hold ports 3001 and 3002 for the life of the
// process, so the tests that need those ports free run first, in collection "1 ...", and none run
// in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("tests.CollectionsByName", "tests")]

namespace tests
{
    public class CollectionsByName : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
        {
            return collections.OrderBy(c => c.DisplayName);
        }
    }

    [CollectionDefinition("1 ports free")]
    public class PortsFree
    {
    }

    [CollectionDefinition("2 servers")]
    public class WithServers : ICollectionFixture<Servers>
    {
    }

    /// <summary>The power controller's side: one UDPserver and one Election for the process.</summary>
    public class Servers
    {
        public readonly BlockingCollection<MessageArgs> requests = new BlockingCollection<MessageArgs>();
        public readonly Election election = new Election(new EventLog(), IPAddress.Loopback);

        public Servers()
        {
            new UDPserver().callHandler += (server, request) => requests.Add(request);
        }
    }
}
