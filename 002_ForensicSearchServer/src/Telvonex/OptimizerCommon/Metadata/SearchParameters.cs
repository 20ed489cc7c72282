using System;
using System.Collections.Generic;
using System.Linq;
using Telvonex.OptimizerCommon.Metadata.VideoObjectSearch;

namespace Telvonex.OptimizerCommon.Metadata
{
    /// <summary>
    /// Identifies a device by its entity GUID in string form.
    /// </summary>
    internal class DeviceId : IEquatable<DeviceId>
    {
        public DeviceId(Item device)
        {
            Id = device.Guid.ToString();
        }

        public string Id { get; }

        public bool Equals(DeviceId other) => other is object && Id == other.Id;

        public override bool Equals(object obj) => Equals(obj as DeviceId);

        public override int GetHashCode() => Id.GetHashCode();

        public static bool operator ==(DeviceId a, DeviceId b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(DeviceId a, DeviceId b) => !(a == b);

        public override string ToString() => Id;
    }

    /// <summary>
    /// One device to search and the time ranges to search on it; null ranges mean all of its data.
    /// </summary>
    internal class DeviceParameters : IEquatable<DeviceParameters>
    {
        public DeviceParameters(Item device, TimeRangeCollection timeRanges)
        {
            Device = device;
            DeviceId = new DeviceId(device);
            TimeRanges = timeRanges ?? new TimeRangeCollection();
        }

        public Item Device { get; }

        public DeviceId DeviceId { get; }

        public TimeRangeCollection TimeRanges { get; }

        public bool Equals(DeviceParameters other)
        {
            return other != null && DeviceId == other.DeviceId
                && TimeRanges.Items.Select(r => (r.From, r.To)).SequenceEqual(other.TimeRanges.Items.Select(r => (r.From, r.To)));
        }

        public override bool Equals(object obj) => Equals(obj as DeviceParameters);

        public override int GetHashCode() => DeviceId.GetHashCode();
    }

    internal class SearchParameters
    {
        public SearchParameters(List<DeviceParameters> deviceParameters, bool ascendingOrder, object cookie)
        {
            DeviceParameters = deviceParameters;
            AscendingOrder = ascendingOrder;
            Cookie = cookie;
        }

        public List<DeviceParameters> DeviceParameters { get; }

        public bool AscendingOrder { get; }

        public object Cookie { get; }
    }

    /// <summary>
    /// What a search covered, one report per device.
    /// </summary>
    internal class SearchReport
    {
        public SearchReport()
        {
        }

        public SearchReport(IEnumerable<Item> devices)
        {
            foreach (var device in devices)
            {
                DeviceReports[new DeviceId(device)] = new DeviceReport(device.Name);
            }
        }

        public Dictionary<DeviceId, DeviceReport> DeviceReports { get; } = new Dictionary<DeviceId, DeviceReport>();
    }
}
