// Stand-in for the host system's SDK entities: the role, cameras, video units and the system
// configuration with its custom events, held in memory by the stand-in Engine. Not the host's code.
using System;
using System.Collections.Generic;
using System.Linq;
using Genetec.Sdk.Media;

namespace Genetec.Sdk.Entities
{
    public abstract class Entity
    {
        private bool notice = true;

        protected Entity(Guid guid, string name, EntityType entityType)
        {
            Guid = guid;
            Name = name;
            EntityType = entityType;
        }

        public Guid Guid { get; }

        public string Name { get; set; }

        public EntityType EntityType { get; }

        /// <summary>Host side: the entity tree that the camera selector walks.</summary>
        public List<Guid> HierarchicalChildren { get; } = new List<Guid>();

        public List<Guid> HierarchicalParents { get; } = new List<Guid>();

        internal Engine Engine { get; set; }

        internal void ApplyWithoutNotice(Action<Entity> change)
        {
            notice = false;
            try
            {
                change(this);
            }
            finally
            {
                notice = true;
            }
        }

        /// <summary>A change made through this engine reaches its listeners as a local update.</summary>
        protected void Changed()
        {
            if (notice)
            {
                Engine?.RaiseInvalidated(this, true);
            }
        }
    }

    public class Role : Entity
    {
        private string specificConfiguration;

        public Role(Guid guid, string name) : base(guid, name, EntityType.Role)
        {
        }

        /// <summary>The plug-in type the role runs.</summary>
        public Guid SubType { get; set; }

        public string SpecificConfiguration
        {
            get => specificConfiguration;
            set
            {
                specificConfiguration = value;
                Changed();
            }
        }
    }

    public class VideoUnit : Entity
    {
        public VideoUnit(Guid guid, string name, string manufacturer) : base(guid, name, EntityType.VideoUnit)
        {
            Manufacturer = manufacturer;
        }

        public string Manufacturer { get; }

        public string FirmwareVersion { get; set; }
    }

    public class Camera : Entity
    {
        private readonly List<MetadataRecord> metadata = new List<MetadataRecord>();
        private readonly List<VideoFrame> frames = new List<VideoFrame>();

        public Camera(Guid guid, string name, Guid unit) : base(guid, name, EntityType.Camera)
        {
            Unit = unit;
        }

        public Guid Unit { get; }

        /// <summary>Host side: the streams the camera offers, by media type.</summary>
        public List<MediaStream> MetadataStreams { get; } = new List<MediaStream>();

        /// <summary>Device side: the unit recorded one metadata document at this time.</summary>
        public void AddMetadata(DateTime timestamp, string data)
        {
            lock (metadata)
            {
                metadata.Add(new MetadataRecord(timestamp, data));
            }
        }

        /// <summary>Device side: the archive holds this encoded frame at this time.</summary>
        public void AddFrame(DateTime timestamp, byte[] image)
        {
            lock (frames)
            {
                frames.Add(new VideoFrame(timestamp, image));
            }
        }

        /// <summary>The recorded metadata after the given time, oldest first.</summary>
        public IList<MetadataRecord> GetMetadata(DateTime after)
        {
            lock (metadata)
            {
                return metadata.Where(m => m.Timestamp > after).OrderBy(m => m.Timestamp).ToList();
            }
        }

        internal IList<VideoFrame> GetFrames(DateTime start, DateTime end)
        {
            lock (frames)
            {
                return frames.Where(f => f.Timestamp >= start && f.Timestamp <= end).OrderBy(f => f.Timestamp).ToList();
            }
        }
    }

    public class SystemConfiguration : Entity
    {
        public static readonly Guid SystemConfigurationGuid = new Guid("00000000-0000-0000-0000-000000000007");

        public SystemConfiguration() : base(SystemConfigurationGuid, "System", EntityType.SystemConfiguration)
        {
        }

        public CustomEventService CustomEventService { get; } = new CustomEventService();
    }

    public class CustomEventService
    {
        private readonly List<CustomEvent> customEvents = new List<CustomEvent>();

        public IList<CustomEvent> CustomEvents
        {
            get
            {
                lock (customEvents)
                {
                    return customEvents.ToList();
                }
            }
        }

        public CustomEvent GetCustomEvent(int id)
        {
            lock (customEvents)
            {
                return customEvents.FirstOrDefault(c => c.Id == id);
            }
        }

        public void Add(CustomEvent customEvent)
        {
            lock (customEvents)
            {
                customEvents.Add(customEvent);
            }
        }
    }

    public class CustomEvent
    {
        public CustomEvent(int id, string name, EntityType sourceEntityType)
        {
            Id = id;
            Name = name;
            SourceEntityType = sourceEntityType;
        }

        public int Id { get; }

        public string Name { get; }

        public EntityType SourceEntityType { get; }
    }

    public class MediaStream
    {
        public MediaStream(Guid mediaType)
        {
            MediaType = mediaType;
        }

        public Guid MediaType { get; }
    }
}
