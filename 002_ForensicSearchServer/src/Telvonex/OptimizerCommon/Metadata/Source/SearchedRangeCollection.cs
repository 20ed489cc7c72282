/*
 * Maps each device id to the collection of time ranges searched on it.
 */
using System.Collections.Generic;

namespace Telvonex.OptimizerCommon.Metadata.Source
{
	internal class SearchedRangeCollection : Dictionary<DeviceId, TimeRangeCollection>
	{
	}
}
