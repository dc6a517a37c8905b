/*
 * Sends ASCII commands to port 3001, either broadcast or aimed at one node's address, and treats
 * each send as failed unless an exact "ACK" comes back in time. Each send binds a new socket to
 * the local address on the target's subnet. A helper thread blocks on that socket for the reply
 * while the caller sleeps, and the shared sender field links the two. No reply in time raises
 * AckTimeout, and any other reply raises UnexpectedMsg.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Net.NetworkInformation;

namespace network
{
    public class UDPclient
    {
        /// <summary>
        /// Must match the port UDPserver listens on.
        /// </summary>
        private static int serverPort = 3001; //porta para comunicacao no caso do comando UI/broker
        private UdpClient sender;
		private IPAddress bindAddress;
		private ASCIIEncoding encoder;

		public UDPclient (IPAddress interfaceIp)
		{
			encoder = new ASCIIEncoding ();
			bindAddress = getInterface (interfaceIp);
		}

		public UDPclient (string NIC)
		{
			encoder = new ASCIIEncoding ();
			bindAddress = getInterface (IPAddress.Parse (NIC));
		}

		private IPAddress getInterface(IPAddress ip)
		{
			NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces ();
			            
			foreach (NetworkInterface adapter in nics) {
				var unicastIPInfoCol = adapter.GetIPProperties().UnicastAddresses;
				foreach (var unicatIPInfo in unicastIPInfoCol ) {
					if (unicatIPInfo.Address.AddressFamily == AddressFamily.InterNetwork && unicatIPInfo.IPv4Mask != null) {
						// We're only interested in IPv4 address that are used in the network
						bool same = true;
						byte[] addressBytes = unicatIPInfo.Address.GetAddressBytes ();
						byte[] maskBytes = unicatIPInfo.IPv4Mask.GetAddressBytes ();
						byte[] targetBytes = ip.GetAddressBytes ();
						for (int i = 0; i < maskBytes.Length; i++) {
							addressBytes [i] = (byte)(addressBytes [i] & maskBytes [i]);
							targetBytes [i] = (byte)(targetBytes [i] & maskBytes [i]);
							if (addressBytes [i] != targetBytes [i]) {
								same = false;
							}
						}
						// Is the IP in this network?
						if (same) {
							return unicatIPInfo.Address;
						}
					}
				}
			}

			throw new NoInterface ();
		}

        public void sendMsg(string msg, Node node)
        {
        	sendMsg (msg, node.endPoint);
        }

        public void sendMsg(string msg){
			Byte[] data = encoder.GetBytes(msg);
			Thread t;
			// Placeholder endpoint; Receive overwrites it with whichever host replies first.
			FeedbackData feed = new FeedbackData(new IPEndPoint(IPAddress.Any, 0));

			sender = new UdpClient(new IPEndPoint (bindAddress, 0));
			// Broadcast means the first datagram from any host on this socket counts as the reply.
			sender.Send(data, data.Length, new IPEndPoint(IPAddress.Broadcast, serverPort));
			t = new Thread(new ParameterizedThreadStart(listenFeedback));
			t.Start(feed);
			// Waits three seconds here, against two in the unicast overload.
			Thread.Sleep(3000);
			if (feed.rcvData == null) {
				t.Abort ();
				throw new AckTimeout();
			}
			// Exact case-sensitive match, so "ack" or "ACK " is rejected.
			if (!GenericMethods.equalMsg("ACK", feed.rcvData)) {
				t.Abort ();
				throw new UnexpectedMsg (feed.rcvData);
			}
		}

        public void sendMsg(string msg, IPEndPoint remoteEP)
        {
			Byte[] data = encoder.GetBytes(msg);
			Thread t;
			FeedbackData feed = new FeedbackData(remoteEP);

			sender = new UdpClient(new IPEndPoint (bindAddress, 0));
			// Only the address of remoteEP is used; the port is always serverPort.
			sender.Send(data, data.Length, new IPEndPoint(remoteEP.Address, serverPort));
			t = new Thread(new ParameterizedThreadStart(listenFeedback));
            t.Start(feed);
			Thread.Sleep(2000);
			if (feed.rcvData == null) {
				t.Abort ();
				throw new AckTimeout();
			}
			if (!GenericMethods.equalMsg("ACK", feed.rcvData)) {
				t.Abort ();
				throw new UnexpectedMsg (feed.rcvData);
			}
        }

		private void listenFeedback(object data) {
			// A socket error leaves rcvData null, which sendMsg reports as AckTimeout.
			try {
				((FeedbackData)data).rcvData = sender.Receive(ref ((FeedbackData)data).ep);
			} catch (SocketException) {
				((FeedbackData)data).rcvData = null;
			}
		}
    }
}
