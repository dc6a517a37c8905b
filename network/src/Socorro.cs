/*
 * Broadcasts one "SOCORRO -10" datagram to election port 3002, so each listening node without a
 * running election starts one.
 */
using System.Net.Sockets;
using System.Net;
using System.Text;

namespace network
{
	public static class Socorro
	{
		public static void call() {
			const int socorroPort = 3002;
			ASCIIEncoding encoder = new ASCIIEncoding();
			byte[] buff = encoder.GetBytes ("SOCORRO -10");

			UdpClient sender = new UdpClient (AddressFamily.InterNetwork);
			sender.Send (buff, buff.Length, new IPEndPoint (IPAddress.Broadcast, socorroPort));
			sender.Close ();
		}
	}
}
