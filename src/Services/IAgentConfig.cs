/*
 * Read-only agent settings: tenders to intercept, item, screen and order-mode identifiers, polling
 * and timeout values, debug and query-logging switches, and overlay position, size and display
 * options.
 */
using System.Collections.Generic;

namespace AlohaSatelliteListener.Services
{
	internal interface IAgentConfig
	{
		List<int> TendersToIntercept { get; }
		int DeclineItemId { get; }
		int NewOrderScreenId { get; }
		int FohPollingFrequency { get; }
		bool Debug { get; }
		bool LogQueries { get; }
		int OrderModeId { get; }
		int FohWorkTimeout { get; }
		int OverlayTimeout { get; }
		int OverlayX { get; }
		int OverlayY { get; }
		int OverlayHeight { get; }
		int OverlayWidth { get; }
		int OverlayIdWidth { get; }
		bool OverlayShowTenderName { get; }
	}
}
