/*
 * Runs a leader election over UDP broadcast on port 3002, where the highest random ID wins. The
 * constructor picks the local address on the same subnet as the given IP and starts a listener
 * thread. invokeElection broadcasts ELECTION from a fresh socket and lets a helper thread wait on
 * that socket for a SHUT. If none arrives within two seconds, it broadcasts LEADER. The listener
 * answers lower IDs with SHUT and starts its own election, and it records LEADER senders with a
 * higher or equal ID.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Net.NetworkInformation;
using System.Diagnostics;

namespace network
{
	public struct MsgElectData
	{
		public string msgType;
		public int senderID;
	}

	public class Election
	{
		/// <summary>
		/// Shared by the broadcasts and the listener, and the same port Socorro sends to.
		/// </summary>
		private static int commPort = 3002; 
		public readonly ElectionInfo electionInfo;
		private IPAddress bindAddress;
		private bool receivedShut;
		/// <summary>
		/// Replaced on each election. SHUT replies come back to this socket because peers answer
		/// the endpoint the ELECTION came from.
		/// </summary>
		private UdpClient sender;
		private ASCIIEncoding encoder;
		private EventLog logger;

		private void log(string str) {
			logger.Source = "Election";
			logger.WriteEntry(str);
		}

		//construtor
		public Election(EventLog eventLogger, IPAddress interfaceIp)
		{
			logger = eventLogger;
			electionInfo = new ElectionInfo();
			encoder = new ASCIIEncoding();
			bindAddress = getInterface (interfaceIp);

			//inicializar a thread para estar sempre alerta a pedidos de election
			Thread listenThread = new Thread (new ThreadStart (electionListener));
			listenThread.Start ();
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

		public void invokeElection()
		{
			electionInfo.beginElection ();

			Byte[] mensagem;
			IPEndPoint ep = new IPEndPoint (IPAddress.Broadcast, commPort);

			mensagem = encoder.GetBytes (string.Format("ELECTION {0}", electionInfo.myID));

			sender = new UdpClient (new IPEndPoint (bindAddress, 0));
			sender.Send (mensagem, mensagem.Length, ep);

			receivedShut = false;
			Thread thread = new Thread (new ParameterizedThreadStart (listenShut));
			thread.Start (ep);
			// If a SHUT arrived, a higher node is running, and this node stays in the electing
			// state until that node's LEADER arrives.
			Thread.Sleep (2000);
			if (!receivedShut) {
				thread.Abort();
				// This node hears its own LEADER too. Equal IDs pass to setLeader, which skips the
				// event for its own ID.
				mensagem = encoder.GetBytes (string.Format("LEADER {0}", electionInfo.myID));
				sender.Send (mensagem, mensagem.Length, ep);
			}

		}

		private void listenShut(object remoteEP)
		{
			IPEndPoint equiv = (IPEndPoint) remoteEP; //lixo alocado para saber o ip de rececao, pode ser usado do metodo inicial
			// Blocks until any datagram reaches the election socket; anything other than SHUT
			// raises UnexpectedMsg.
			byte[] buff = sender.Receive (ref equiv);
			MsgElectData msg = GenericMethods.parseElectionMsg (buff);
			log (string.Format ("Msg: \"{0}\" From: {1}", msg.msgType, msg.senderID));
			if (GenericMethods.equalMsg ("SHUT", msg.msgType)) {
				receivedShut = true;
			} else {
				throw new UnexpectedMsg (msg);
			}
		}

		private void sendShut(IPEndPoint receiverRemoteEP)
		{
			byte[] mensagem = encoder.GetBytes (string.Format("SHUT {0}", electionInfo.myID));
			//socket proprio: o sender pode estar a ser usado por uma eleicao a espera de SHUT
			UdpClient shutSender = new UdpClient (new IPEndPoint (bindAddress, 0));
			shutSender.Send (mensagem, mensagem.Length, receiverRemoteEP);
			shutSender.Close ();
		}

		private void electionListener()
		{
			Byte[] buffer = new Byte[1024];
			IPEndPoint remoteEP = new IPEndPoint (IPAddress.Any, 0);
			UdpClient listener = new UdpClient (commPort);
			listener.DontFragment = true;

			while (true) {
				buffer = listener.Receive (ref remoteEP);
				MsgElectData msg;
				try {
					msg = GenericMethods.parseElectionMsg (buffer);
				} catch (UnexpectedMsg) {
					log (string.Format ("Ignoring malformed msg From: {0}", remoteEP));
					continue;
				}

				if (GenericMethods.equalMsg ("ELECTION", msg.msgType)) {
					// For example, myID 40 answers ELECTION 25 with SHUT and starts its own
					// election, but stays silent on ELECTION 60. invokeElection runs on this
					// thread, so receiving pauses for at least two seconds.
					if (electionInfo.myID > msg.senderID) {
						sendShut (remoteEP);
						if (!electionInfo.electionRunning)
							invokeElection ();
					}
				} else if (GenericMethods.equalMsg ("LEADER", msg.msgType)) {
					// A LEADER from a lower ID is contested the same way. Otherwise, its source
					// endpoint becomes the leader's endpoint.
					if (electionInfo.myID > msg.senderID) {
						sendShut (remoteEP);
						if (!electionInfo.electionRunning)
							invokeElection ();
					} else {
						electionInfo.setLeader (msg.senderID, remoteEP);
						log (string.Format ("Setting Leader to ID: {0}", msg.senderID));
					}
				} else if (GenericMethods.equalMsg ("SOCORRO", msg.msgType)) {
					// SOCORRO starts an election whatever its ID field says, unless one is already
					// running.
					if (!electionInfo.electionRunning) {
						invokeElection ();
					}
				} else {
					log (string.Format ("Ignoring unexpected msg From: {0}", remoteEP));
				}
			}
		}


	}
}
