/*
 * Holds this node's random ID, the known leader, and a volatile flag for a running election, which
 * setLeader clears when a LEADER is accepted.
 */
using System;
using System.Net;

namespace network
{
    public class ElectionInfo
    {
		public readonly int myID;
        public Node leader;
        public volatile bool electionRunning;

		public delegate void SetLeaderHandler(ElectionInfo electionInfo, EventArgs args);
		public event SetLeaderHandler setLeaderHandler;

        public ElectionInfo()    //construtor
        {
            electionRunning = false;
            // IDs fall in the range 0 to 4999999.
            myID = (new Random()).Next(0, 5000000);
            leader = new Node(-1, new IPEndPoint(IPAddress.Broadcast, 0));
        }

        public void setLeader(int id, IPEndPoint ep)
        {
            electionRunning = false;
            leader = new Node(id, ep);
			// The event fires only for a leader other than this node.
			if ((setLeaderHandler != null) && (id != myID)) {
				setLeaderHandler(this, null);
			}
        }

        public void beginElection()
        {
            electionRunning = true;
        }

    }
}
