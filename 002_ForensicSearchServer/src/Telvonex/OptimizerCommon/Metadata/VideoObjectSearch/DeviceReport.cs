/*
 * Summarizes one device's search: the time ranges searched, the ranges holding data, how many
 * objects were found and the union of their detected attributes. The constructor starts both range
 * collections empty, so two reports can be added before any ranges are set.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

using Telvonex.OptimizerCommon.Persistence.Json;
using Telvonex.OptimizerCommon.Util;

using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
	[DataContract]
	[Localizable(false)]
	internal class DeviceReport
	{
		[JsonConstructor]
		public DeviceReport(string deviceName = null)
		{
			DeviceName = deviceName;
			SearchedRanges = new TimeRangeCollection();
			DataRanges = new TimeRangeCollection();
		}

		[DataMember(Name = "Device")]
		public string DeviceName { get; }

		[DataMember(Name = "SearchedRange")]
		public TimeRangeCollection SearchedRanges { get; set; }

		[DataMember(Name = "DataRanges")]
		public TimeRangeCollection DataRanges { get; set; }

		[DataMember(Name = "ObjectCount")]
		public int ObjectCount { get; set; }

		[DataMember(Name = "ObjectAttributes")]
		[JsonConverter(typeof(SafeEnumConverter<ObjectAttribute>))]
		public SafeEnum<ObjectAttribute> DetectedObjectAttributes { get; set; }

		/// <summary>
		/// Builds a new report and leaves both operands unchanged. The name is taken from b unless
		/// b's name is null or empty. Object counts add, so 3 and 4 give 7. Attribute flags are
		/// OR-ed together, and both range collections are combined with TimeRangeCollection's own +
		/// operator.
		/// </summary>
		public static DeviceReport operator +(DeviceReport a, DeviceReport b)
		{
			DeviceReport result = new DeviceReport(string.IsNullOrEmpty(b.DeviceName) ? a.DeviceName : b.DeviceName);
			result.SearchedRanges = a.SearchedRanges + b.SearchedRanges;
			result.ObjectCount = a.ObjectCount + b.ObjectCount;
			result.DetectedObjectAttributes = (a.DetectedObjectAttributes | b.DetectedObjectAttributes);
			result.DataRanges = a.DataRanges + b.DataRanges;
			return result;
		}
	}
}
