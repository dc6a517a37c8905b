using System;
using System.Diagnostics;
using System.Net;
using System.Threading;
using network;

namespace PowerController
{
    /// <summary>
    /// The other end of the cluster controller's requests: a UDPserver and an Election on the
    /// interface given as argument. Prints each request and each change of leader until stopped.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            UDPserver server = new UDPserver();
            server.callHandler += (sender, request) =>
                Console.WriteLine("Request {0}: {1}", request.messageType, string.Join(" ", request.messageArgsExtra));

            Election election = new Election(new EventLog(), IPAddress.Parse(args[0]));
            Console.WriteLine("Election id: {0}", election.electionInfo.myID);
            election.invokeElection();
            for (int leader = -1; ; Thread.Sleep(200))
            {
                if (election.electionInfo.leader.ID != leader)
                    Console.WriteLine("Leader: {0}", leader = election.electionInfo.leader.ID);
            }
        }
    }
}
