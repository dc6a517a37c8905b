/*
 * Pairs an election ID with the endpoint that node was heard from.
 */
using System.Net;

namespace network
{
    public class Node
    {
        public int ID;
        public IPEndPoint endPoint;
        public Node(int id, IPEndPoint EP)
        {
            ID = id;
            endPoint = EP;
        }
    }
}
