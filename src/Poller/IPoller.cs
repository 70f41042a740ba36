using System;
using System.Collections.Generic;
using AlohaSatelliteListener.Services;

namespace AlohaSatelliteListener.Poller
{
	/// <summary>
	/// Dependencies are set-only, so callers cannot read them back through this interface.
	/// </summary>
	internal interface IPoller
	{
		/// <summary>
		/// Poll Aloha for new payments.
		/// </summary>
		void PollOnce();

		/// <summary>
		/// The payments service to use.
		/// </summary>
		IPaymentsService PaymentsService { set; }

		/// <summary>
		/// Zero or more events to fire when payments are found.
		/// </summary>
		IEnumerable<EventHandler<PaymentsPolledArgs>> PaymentsPolledHandlers { set; }
	}
}
