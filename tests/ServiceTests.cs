using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using network;
using Xunit;

namespace tests
{
    [Collection("1 ports free")]
    public class ServiceWithoutPowerControllerTests
    {
        [Fact]
        public void UnackedRequestCallsSocorroOnceAndIsSentAgainUntilAcked()
        {
            using (UdpClient peer = new UdpClient(3001))
            using (UdpClient socorro = new UdpClient(3002))
            using (Service service = Service.Start())
            {
                peer.Client.ReceiveTimeout = socorro.Client.ReceiveTimeout = 30000;
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                service.Record("1 7");
                Assert.Equal("3 g-n1 g-n2", Encoding.ASCII.GetString(peer.Receive(ref from)));
                Assert.Equal("SOCORRO -10", Encoding.ASCII.GetString(socorro.Receive(ref from)));
                Assert.Equal("3 g-n1 g-n2", Encoding.ASCII.GetString(peer.Receive(ref from)));
                Assert.Equal("3 g-n1 g-n2", Encoding.ASCII.GetString(peer.Receive(ref from)));
                peer.Send(Encoding.ASCII.GetBytes("ACK"), 3, from);

                Assert.Equal(0, socorro.Available);
                Assert.Equal(2, service.Log().Count(entry => entry == "Request timeout"));
            }
        }

        [Fact]
        public void UnspecifiedInterfaceHandlesNoRecord()
        {
            using (Service service = Service.Start("0.0.0.0"))
            {
                service.WaitForLog("Unspecified network interface. Reinstall DaltaVex Failover Cluster Controller with a valid Interface.");
                Thread.Sleep(2000);
                Assert.DoesNotContain("Starting Event Watcher.", service.Log());
            }
        }
    }

    [Collection("2 servers")]
    public class ServiceTests
    {
        private readonly Servers servers;

        public ServiceTests(Servers servers)
        {
            this.servers = servers;
        }

        private string nextRequest()
        {
            MessageArgs request;
            Assert.True(servers.requests.TryTake(out request, 30000));
            return (int) request.messageType + " " + string.Join(" ", request.messageArgsExtra);
        }

        /// <summary>
        /// Jobs 1 and 2 reserve all three idle nodes and wake U1 and U2; job 8 between them has one
        /// core, needs no node and reserves none.
        /// </summary>
        private Service startWithTwoJobs()
        {
            Service service = Service.Start();
            service.Record("0 1");
            service.Record("0 8");
            service.Record("0 2");
            Assert.Equal("1 g-u1 g-u2", nextRequest());
            return service;
        }

        [Fact]
        public void NewJobReservesIdleNodesAndWakesTheShortfall()
        {
            // Job 1 gets 2 of the 3 idle nodes and sends nothing, so the first request is job 2's:
            // the last idle node and 2 unreachable ones woken.
            using (startWithTwoJobs())
            {
            }
        }

        [Fact]
        public void JobEndTakesTheFirstQueuedJobThatFitsElseStandsIdleNodesBy()
        {
            using (Service service = startWithTwoJobs())
            {
                service.Record("0 3");
                service.Record("0 5");
                // Job 3 needs 7 nodes of 6 and stays queued; job 5 needs 5: 2 more than the idle
                // nodes, and only U3 of the unreachable ones is not reserved yet.
                service.Record("2 1");
                Assert.Equal("1 g-u3", nextRequest());
                // Head nodes and busy or offline ones are never stood by.
                service.Record("4 2");
                Assert.Equal("3 g-n1 g-n2", nextRequest());
            }
        }

        [Fact]
        public void NodeDownFreesItsGuidForALaterJob()
        {
            using (Service service = startWithTwoJobs())
            {
                service.Record("13 u1");
                service.Record("0 6");
                Assert.Equal("1 g-u1", nextRequest());
            }
        }
    }
}
