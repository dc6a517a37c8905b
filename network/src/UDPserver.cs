using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace network
{
    public class UDPserver
    {
        private static int listeningPort = 3001; //porta para broker/one cuidarem das mensagens remotas
        private volatile bool listening;
        private ASCIIEncoding encoder;
        private IPEndPoint remoteEP;
		private UdpClient receiver;

		public delegate void CallHandler(UDPserver server, MessageArgs args);
		public event CallHandler callHandler;
        
        //inicializacao receiver, etc
        public UDPserver()
        {
            encoder = new ASCIIEncoding();
            remoteEP = new IPEndPoint(IPAddress.Any, 0);

            // Binds port 3001 on all interfaces, so a second server in the same process, or any
            // socket already there, makes this throw.
            receiver = new UdpClient(listeningPort);
			receiver.DontFragment = true;

			listening = true; //boolean que controla o while do listen
            Thread thread = new Thread(new ThreadStart(listenUDP));
            thread.Start();
        }

        //para o while que esta a correr no background
        public void stop()
        {
            listening = false;
            receiver.Close(); //desbloqueia o Receive e liberta a porta
        }

        //recebe uma mensagem e responde com ACK
        //esta thread e chamada no construtor do server
        private void listenUDP()
       {
			byte[] data = new byte[1024];
			byte[] ack = encoder.GetBytes("ACK");

			while (listening) {
				
				try {
					data = receiver.Receive(ref remoteEP);
					// The ACK goes out before parsing, so a malformed message is still
					// acknowledged and then dropped below.
					receiver.Send(ack, ack.Length, remoteEP);
				} catch (SocketException) {
					continue; //remetente que desapareceu (connection reset) ou socket fechado pelo stop
				} catch (ObjectDisposedException) {
					break;
				}

				if (callHandler != null) {
					MessageArgs args;
					try {
						args = new MessageArgs(data);
					} catch (FormatException) {
						continue;
					} catch (OverflowException) {
						continue;
					}
					// Handlers run asynchronously, possibly at the same time and out of arrival
					// order; the loop goes back to Receive at once.
					callHandler.BeginInvoke(this, args, null, null);
				}
			}
		}
    }
}
