/*
 * ASCII helpers that compare message texts and split election datagrams into a command word and an
 * integer ID.
 */
using System;
using System.Text;

namespace network
{
	public static class GenericMethods
	{
		public static bool equalMsg(byte[] s1, byte[] s2)
		{
			ASCIIEncoding encoder = new ASCIIEncoding ();
			return equalMsg(encoder.GetString (s1), encoder.GetString (s2));
		}

		//recebem estruturas poe serem diferentes (consoante o lado do envio)
		public static bool equalMsg(string s1, byte[] s2)
		{
			ASCIIEncoding encoder = new ASCIIEncoding ();
			return equalMsg (s1, encoder.GetString (s2));
		}

		//estrutura base da comparação
		public static bool equalMsg(string s1, string s2)
		{
			// Culture-aware, case-sensitive comparison of whole strings.
			if (string.Compare(s1, s2) == 0)
				return true;
			else
				return false;
		}

		public static MsgElectData parseElectionMsg(byte[] msg)
		{
			ASCIIEncoding encoder = new ASCIIEncoding ();
			string rcv = encoder.GetString (msg);
			MsgElectData rcvMsg;

			string[] strArray = rcv.Split (' ');
			int senderID;
			// For example, "LEADER 42" gives LEADER and 42, while "LEADER" or "LEADER x" throws
			// UnexpectedMsg. Fields after the ID are ignored.
			if (strArray.Length < 2 || !Int32.TryParse (strArray [1], out senderID)) {
				throw new UnexpectedMsg (msg);
			}
			rcvMsg.msgType = strArray [0];
			rcvMsg.senderID = senderID;

			return rcvMsg;
		}
	}
}
