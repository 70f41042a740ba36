/*
 * A WebClient that gives every request it creates the timeout set at construction, converted from
 * a TimeSpan to whole milliseconds.
 */
using System;
using System.Net;

namespace AlohaSatelliteListener.Clients.TerminalApi
{
	internal class TimeoutWebClient : WebClient
	{
		public TimeoutWebClient(TimeSpan timeout)
		{
			customTimeout = Convert.ToInt32(timeout.TotalMilliseconds);
		}

		protected override WebRequest GetWebRequest(Uri address)
		{
			var request = base.GetWebRequest(address);
			request.Timeout = customTimeout;
			return request;
		}

		private int customTimeout;
	}
}
