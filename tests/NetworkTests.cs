/*
 * Tests the network library's UDP requests and election over loopback. RequestFailureTests run in
 * collection "1 ports free", before the shared servers take ports 3001 and 3002. There, a second
 * request to a stopped server raises AckTimeout, a peer answering other than ACK raises
 * UnexpectedMsg, and malformed LEADER messages are rejected. ServerTests share one Servers
 * fixture, so its election's state carries from test to test. They check that requests are
 * acknowledged and raised, and that the election leads alone, shuts a lower ELECTION, follows a
 * higher LEADER and takes the lead back.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using network;
using Xunit;

namespace tests
{
    [Collection("1 ports free")]
    public class RequestFailureTests
    {
        [Fact]
        public void RequestToAStoppedServerTimesOut()
        {
            UDPserver server = new UDPserver();
            UDPclient client = new UDPclient("127.0.0.1");
            // The first request is acknowledged, which shows the server answered. The timeout on
            // the second therefore comes from stop() alone.
            client.sendMsg("1 guidA");
            server.stop();
            Assert.Throws<AckTimeout>(() => client.sendMsg("1 guidA"));
        }

        [Fact]
        public void OtherAnswerThanAckIsUnexpected()
        {
            // This peer can bind 3001 only because this collection runs before any UDPserver holds
            // that port.
            using (UdpClient peer = new UdpClient(3001))
            {
                // The peer reads the one request and answers NAK to whichever endpoint sent it.
                new Thread(() =>
                {
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    peer.Receive(ref from);
                    peer.Send(Encoding.ASCII.GetBytes("NAK"), 3, from);
                }).Start();
                var error = Assert.Throws<UnexpectedMsg>(() =>
                    new UDPclient(IPAddress.Loopback).sendMsg("1 guidA", new Node(1, new IPEndPoint(IPAddress.Loopback, 0))));
                // rcvMsg carries the unexpected answer's text.
                Assert.Equal("NAK", error.rcvMsg);
            }
        }

        [Fact]
        public void MalformedElectionMessageIsUnexpected()
        {
            // A non-numeric id and a missing id must both be rejected.
            Assert.Throws<UnexpectedMsg>(() => GenericMethods.parseElectionMsg(Encoding.ASCII.GetBytes("LEADER x")));
            Assert.Throws<UnexpectedMsg>(() => GenericMethods.parseElectionMsg(Encoding.ASCII.GetBytes("LEADER")));
        }
    }

    [Collection("2 servers")]
    public class ServerTests
    {
        private readonly Servers servers;
        /// <summary>
        /// Read through the fixture on each use, because the election may replace or change its
        /// info between tests.
        /// </summary>
        private ElectionInfo info { get { return servers.election.electionInfo; } }

        public ServerTests(Servers servers)
        {
            this.servers = servers;
        }

        /// <summary>
        /// Without a given client, a fresh one sends. A test that needs the reply passes its own
        /// bound client, because the answer goes back to the sender's port.
        /// </summary>
        private static void send(string msg, UdpClient from = null)
        {
            byte[] data = Encoding.ASCII.GetBytes(msg);
            (from ?? new UdpClient()).Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, 3002));
        }

        /// <summary>
        /// Polls every 100 ms for up to 10 s, then asserts once more. A condition met just at the
        /// deadline still passes.
        /// </summary>
        private static void waitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 10000)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        [Fact]
        public void RequestIsAckedAndRaisedWithTypeAndGuids()
        {
            UDPclient client = new UDPclient("127.0.0.1");
            // Of these two messages only the second is raised, as SAVE_VM with both guids. The
            // count of 0 after one take shows the START message raised nothing.
            client.sendMsg("START 1234");
            client.sendMsg("3 guidA guidB");

            MessageArgs request;
            Assert.True(servers.requests.TryTake(out request, 5000));
            Assert.Equal(MsgType.SAVE_VM, request.messageType);
            Assert.Equal(new[] { "guidA", "guidB" }, request.messageArgsExtra);
            Assert.Equal(0, servers.requests.Count);
        }

        [Fact]
        public void ElectionAloneBecomesLeader()
        {
            servers.election.invokeElection();
            waitFor(() => info.leader.ID == info.myID && !info.electionRunning);
        }

        [Fact]
        public void LowerElectionGetsShut()
        {
            using (UdpClient peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // Receive throws after 5 s instead of hanging if no SHUT comes.
                peer.Client.ReceiveTimeout = 5000;
                // The test relies on -1 being below the election's id. The election then answers
                // the sender with SHUT and its own id, then wins the election it starts.
                send("ELECTION -1", peer);
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                Assert.Equal("SHUT " + info.myID, Encoding.ASCII.GetString(peer.Receive(ref from)));
            }
            waitFor(() => info.leader.ID == info.myID && !info.electionRunning);
        }

        [Fact]
        public void HigherLeaderIsFollowedUntilSocorroStartsAnElection()
        {
            int raisedFor = 0;
            // The handler records the leader id that the event was raised with.
            ElectionInfo.SetLeaderHandler handler = (electionInfo, args) => raisedFor = electionInfo.leader.ID;
            info.setLeaderHandler += handler;
            try
            {
                // An id above the election's own makes it follow that leader without starting an
                // election.
                send("LEADER 6000000");
                waitFor(() => raisedFor == 6000000 && info.leader.ID == 6000000);

                // After Socorro.call the election runs again, and with no higher peer answering,
                // its own id leads.
                Socorro.call();
                waitFor(() => info.leader.ID == info.myID && !info.electionRunning);
            }
            finally
            {
                // Removed because the shared fixture's election outlives this test and would keep
                // calling the handler.
                info.setLeaderHandler -= handler;
            }
        }
    }
}
