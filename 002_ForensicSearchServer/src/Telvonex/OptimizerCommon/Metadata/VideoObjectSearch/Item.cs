using System;

namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
    /// <summary>
    /// A device, by name and entity GUID.
    /// </summary>
    internal class Item
    {
        public Item(string name, Guid guid)
        {
            Name = name;
            Guid = guid;
        }

        public string Name { get; }

        public Guid Guid { get; }

        public override string ToString() => Name;
    }

    /// <summary>
    /// An analytics object: its device, its object id and the metadata source that reported it.
    /// </summary>
    internal class SourceObjectId : IEquatable<SourceObjectId>
    {
        public SourceObjectId(DeviceId deviceId, int objectId, string source)
        {
            DeviceId = deviceId;
            ObjectId = objectId;
            Source = source;
        }

        public DeviceId DeviceId { get; }

        public int ObjectId { get; }

        public string Source { get; }

        public bool Equals(SourceObjectId other)
        {
            return other != null && DeviceId == other.DeviceId && ObjectId == other.ObjectId && Source == other.Source;
        }

        public override bool Equals(object obj) => Equals(obj as SourceObjectId);

        public override int GetHashCode() => (DeviceId, ObjectId, Source).GetHashCode();
    }
}
