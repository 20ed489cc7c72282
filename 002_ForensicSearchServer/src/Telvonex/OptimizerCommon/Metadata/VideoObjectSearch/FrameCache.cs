/*
 * Concurrent map from a source object id to the list of frame objects kept for it.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

using Telvonex.OptimizerCommon.Metadata.Analytics;

using Newtonsoft.Json;
namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
	internal class FrameCache : ConcurrentDictionary<SourceObjectId, List<FrameObject>>
	{
	}
}
