/*
 * Accumulates counters for received metadata: packets, errors, events, analytics items, frames and
 * object trees, plus the last error text. The + operator adds b's counts into a and returns a, so
 * the left operand itself is changed.
 */
using System;

namespace Telvonex.OptimizerCommon.Metadata.Source
{
	internal class MetadataContent
	{
		public int PacketCount { get; set; }
		public int ErrorCount { get; set; }
		public int EventCount { get; set; }
		public int AnalyticsCount { get; set; }
		public string LastError { get; set; }
		public int AnalyticsFrameCount { get; set; }
		public int AnalyticsObjectTreeCount { get; set; }

		public static MetadataContent operator +(MetadataContent a, MetadataContent b)
		{
			a.PacketCount += b.PacketCount;
			a.ErrorCount += b.ErrorCount;
			a.EventCount += b.EventCount;
			a.AnalyticsCount += b.AnalyticsCount;
			a.AnalyticsFrameCount += b.AnalyticsFrameCount;
			a.AnalyticsObjectTreeCount += b.AnalyticsObjectTreeCount;
			// A null or empty error in b leaves a's last error in place, so a later clean tally
			// does not erase an earlier error.
			if (!String.IsNullOrEmpty(b.LastError)) {
				a.LastError = b.LastError;
			}
			return a;
		}
	}
}
