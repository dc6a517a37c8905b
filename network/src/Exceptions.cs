using System.Net.Sockets;
using System.Text;
using System.Net.NetworkInformation;

namespace network
{
    //criamos uma nova classe para exceptions criadas por nos pois Socket exceptions nao recebem argumentos novos/flexiveis construtor
    public class GelatineNetworkException : SocketException
    {
        public GelatineNetworkException()
            : base()
        { }
    }

	//excepcao quando recebo msg indesejada
	public class UnexpectedMsg : GelatineNetworkException
	{
		private ASCIIEncoding encoder;
		public MsgElectData msgData;
		public string rcvMsg;
		/// <summary>
		/// Keeps the parsed election message; rcvMsg holds only its type.
		/// </summary>
		public UnexpectedMsg (MsgElectData receivedMsg)
			: base()
		{
			msgData = receivedMsg;
			rcvMsg = msgData.msgType;
		}

		/// <summary>
		/// Used when the bytes could not be parsed; rcvMsg gets the whole payload decoded as ASCII.
		/// </summary>
		public UnexpectedMsg(byte[] receivedData)
		{
			encoder = new ASCIIEncoding();
			rcvMsg = encoder.GetString(receivedData);
		}
	}

	/// <summary>
	/// Thrown by sendMsg when no reply arrives within its wait.
	/// </summary>
	public class AckTimeout : GelatineNetworkException
	{
		public AckTimeout()
			: base()
		{ }
	}

	public class NoInterface : GelatineNetworkException
	{
		public NoInterface()
			: base()
		{ }
	}

    
}
