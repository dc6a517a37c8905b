/*
 * Carries a reply thread's receive endpoint and the bytes it received.
 */
using System;
using System.Net;

namespace network
{
	internal class FeedbackData
	{
		public IPEndPoint ep;
		public Byte[] rcvData;

		public FeedbackData (IPEndPoint endpoint)
		{
			ep = endpoint;
		}
	}
}
