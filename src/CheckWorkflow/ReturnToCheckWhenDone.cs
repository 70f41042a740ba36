using Interop.AlohaFOHLib;
using System;

namespace AlohaSatelliteListener.CheckWorkflow
{
    /// <summary>
    /// Uses the passed IberDepot instance to make sure the terminal is focused on the passed check ID once disposed.
    /// Note, it's your responsibility to call Dispose()! This is usually done with a try-with-resources construction.
    /// Example usage:
    /// using (var recallOnceDone = new ReturnToCheckWhenDone(iDepot, iberFuncsClient, checkId, screenId)) {
    ///    // Some stuff and thing
    ///    iDepot.CreateNewTransaction();
    ///    // ...
    /// }
    /// </summary>
    class ReturnToCheckWhenDone : IDisposable
    {
        IberDepot iberDepotClient;
        IIberFuncs12 iberFuncsClient;
        int returnToThisTableId;
        int newTableScreenId;
        log4net.ILog logger = log4net.LogManager.GetLogger(typeof(ReturnToCheckWhenDone));
        private bool disposed = false;

        /// <summary>
        /// CheckId is the table the terminal returns to on Dispose. A value of 0 means no table was
        /// in focus, and Dispose then recalls nothing.
        /// </summary>
        internal ReturnToCheckWhenDone(IberDepot IberDepotClient, IIberFuncs12 IberFuncsClient, int CheckId, int ScreenId)
        {
            iberDepotClient = IberDepotClient;
            iberFuncsClient = IberFuncsClient;
            returnToThisTableId = CheckId;
            newTableScreenId = ScreenId;
            logger.Debug($"Will return to table {returnToThisTableId} when done");
        }

        /// <summary>
        /// Captures the table in focus right now, so the terminal comes back to it when the block
        /// ends.
        /// </summary>
        internal ReturnToCheckWhenDone(IberDepot IberDepotClient, IIberFuncs12 IberFuncsClient, int ScreenId)
            : this(IberDepotClient, IberFuncsClient, getCurrentTableId(IberDepotClient), ScreenId) {}

        /// <summary>
        /// Reads CURRENT_TABLE_ID from the first entry of the internal local-state enumeration.
        /// This is queried again in Dispose to see whether focus moved during the block.
        /// </summary>
        private static int getCurrentTableId(IberDepot IberDepotClient)
        {
            // IDepot doesn't seem to have a method that just returns the table id - look at the 
            // global data to get it
            return IberDepotClient.GetEnum(Constants.ALOHA_INTERNAL_LOCALSTATE).First().GetLongVal("CURRENT_TABLE_ID");
        }

        public void Dispose()
        {
            // The flag makes a second Dispose call do nothing, so a table is never recalled twice.
            if (!disposed)
            {
                disposed = true;
                // Zero is the "nothing was focused" marker captured at construction.
                if (returnToThisTableId == 0)
                {
                    logger.Debug("No table was in focus at the start of this block, will not recall any table");
                }
                else if (returnToThisTableId == getCurrentTableId(iberDepotClient))
                {
                    logger.Debug($"Already focused on table {returnToThisTableId}, will not recall");
                    // Focus never left the table, so only the check display is redrawn to show
                    // changes made inside the block.
                    iberFuncsClient.RefreshCheckDisplay();
                }
                else if (returnToThisTableId == iberFuncsClient.GetNewOrder(Constants.MyTermId))
                {
                    // This pattern will turn out to be when we are on a "new order" table. A bit counter-intuitively, 
                    // RecallOrder is not how you recall a new order - apparently you use RecallOrder with ID 0 and that
                    // will call out the first available new order.

                    // Luckily we've had occasion to recall a non-new order with SwitchAndDisplayFOHScreen() so let's just
                    // do this using interface 22 as a fallback.
                    var iberFuncsClient22 = iberFuncsClient as IIberFuncs22;
                    // SwitchAndDisplayFOHScreen is only on the newer interface. When the client
                    // does not implement it, this path logs and leaves focus where it is.
                    if (iberFuncsClient22 != null)
                    {
                        // Opens the given table on the screen passed to the constructor.
                        iberFuncsClient22.SwitchAndDisplayFOHScreen(Constants.MyTermId, returnToThisTableId, newTableScreenId);
                    }
                    else
                    {
                        logger.Debug("Unable to SwitchAndDisplayFOHScreen: No support for IIberFuncs22.");
                    }
                }
                else
                {
                    logger.Debug($"Returning to new order table {returnToThisTableId}");
                    // The 0 is passed in the position the comment above describes for recalling
                    // orders, with the table ID given as the last argument.
                    iberFuncsClient.RecallOrder(Constants.MyTermId, 0, returnToThisTableId);
                    iberFuncsClient.RefreshCheckDisplay();
                }
            }
        }
    }
}
