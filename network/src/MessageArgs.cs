/*
 * Parses space-separated ASCII text: the first field is MsgType's integer value, and the rest
 * become extra arguments.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace network
{
	public enum MsgType
	{
		FLAVOR_CHANGED, START_VM, STOP_VM, SAVE_VM 
	}

	public class MessageArgs : EventArgs
	{
		public readonly MsgType messageType;
		public readonly List<string> messageArgsExtra = null;

		public MessageArgs(byte[] msg)
		{
			//contrutor
			ASCIIEncoding encoder = new ASCIIEncoding();
			string rcv = encoder.GetString (msg);
			List<string> rcvP = new List<string>(rcv.Split (' '));

			// For example, "1 a b" gives START_VM with extras a and b. A non-numeric first field
			// throws FormatException.
			messageType = (MsgType)Int32.Parse(rcvP [0]);
			messageArgsExtra = rcvP.GetRange (1, rcvP.Count - 1);
		}
	}
}
