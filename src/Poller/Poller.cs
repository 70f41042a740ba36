/*
 * Fetches this terminal's payments through the assigned payments service and raises an event
 * carrying the list. PaymentsService and PaymentsPolledHandlers must be set before PollOnce runs.
 * A missing service is logged as an error and no event is raised.
 */
using log4net;
using System;
using System.Collections.Generic;
using AlohaSatelliteListener.Models;
using AlohaSatelliteListener.Services;

namespace AlohaSatelliteListener.Poller
{
    class PaymentsPolledArgs : EventArgs
    {
        internal List<Payment> Payments { get; set; }
    }

    class Poller : IPoller
    {
        ILog logger = LogManager.GetLogger(typeof(Poller));

        #region PollSubscribers

        public IPaymentsService PaymentsService { private get; set; }
        event EventHandler<PaymentsPolledArgs> PaymentsPolled;
        public IEnumerable<EventHandler<PaymentsPolledArgs>> PaymentsPolledHandlers
        {
            set
            {
                // Assigning the handlers replaces every earlier subscriber instead of adding to
                // them.
                PaymentsPolled = null;
                foreach (var handler in value)
                {
                    PaymentsPolled += handler;
                }
            }
        }
        #endregion
        void IPoller.PollOnce()
        {
            var payments = new List<Payment>();
            try
            {
                if (PaymentsService == null)
                {
                    throw new Exception("Poller used before setting PaymentsService.");
                }
                payments = PaymentsService.GetPayments(Constants.MyTermId);
                // Handlers run synchronously on the polling thread. An exception from any handler
                // lands in the catch below and is logged as "Exception while getting payments".
                PaymentsPolled?.Invoke(this, new PaymentsPolledArgs { Payments = payments });
            } catch (Exception ex)
            {
                logger.Error("Exception while getting payments", ex);
            }
        }
    }
}
