// Stand-in for the host system's SDK engine: an in-memory directory of entities, the engine
// events the plug-ins listen to, and the managers they call. Not the host's code.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Genetec.Sdk.Entities;
using Genetec.Sdk.Events;
using Genetec.Sdk.EventsArgs;
using Genetec.Sdk.Queries;
using Genetec.Sdk.Workflows;

namespace Genetec.Sdk
{
    public enum EntityType { None, Camera, VideoUnit, Role, SystemConfiguration, Alarm, Folder }

    public static class SdkGuids
    {
        public static readonly Guid SystemConfiguration = Entities.SystemConfiguration.SystemConfigurationGuid;
    }

    public enum EventType { None, CustomEvent }

    public enum ReportType { Custom, EntityConfiguration, VideoThumbnail }

    public enum ReportQueryType { QueryCustomReport, IncidentInquiry }

    public enum ReportError { NoError, UknownError, ConnectionFailure }

    public interface IEngine
    {
        ReportManager ReportManager { get; }

        ActionManager ActionManager { get; }

        Entity GetEntity(Guid entityGuid);
    }

    public class Engine : IEngine
    {
        private readonly ConcurrentDictionary<Guid, Entity> entities = new ConcurrentDictionary<Guid, Entity>();
        private HashSet<EventType> eventFilter = new HashSet<EventType>();

        public Engine()
        {
            ReportManager = new ReportManager(this);
            ActionManager = new ActionManager(this);
            TransactionManager = new TransactionManager();
            AddEntity(new SystemConfiguration());
        }

        public event EventHandler<EntitiesInvalidatedEventArgs> EntitiesInvalidated;

        public event EventHandler<EntitiesRemovedEventArgs> EntitiesRemoved;

        public event EventHandler<EventReceivedEventArgs> EventReceived;

        public ReportManager ReportManager { get; }

        public ActionManager ActionManager { get; }

        public TransactionManager TransactionManager { get; }

        /// <summary>The in-memory directory is always reachable.</summary>
        public bool IsConnected => true;

        internal IEnumerable<Entity> Entities => entities.Values;

        public Entity GetEntity(Guid entityGuid)
        {
            return entities.TryGetValue(entityGuid, out var entity) ? entity : null;
        }

        /// <summary>Host side: puts an entity in the directory.</summary>
        public T AddEntity<T>(T entity) where T : Entity
        {
            entity.Engine = this;
            entities[entity.Guid] = entity;
            return entity;
        }

        /// <summary>Host side: deletes entities and tells the listeners.</summary>
        public void RemoveEntities(params Guid[] entityGuids)
        {
            var removed = entityGuids.Select(GetEntity).Where(e => e != null).ToList();
            foreach (var entity in removed)
            {
                entities.TryRemove(entity.Guid, out _);
            }
            EntitiesRemoved?.Invoke(this, new EntitiesRemovedEventArgs(removed.Select(e => new EntityUpdateInfo(e.Guid, e.EntityType)).ToList()));
        }

        /// <summary>Host side: applies a change made by another application.</summary>
        public void UpdateFromDirectory(Guid entityGuid, Action<Entity> change)
        {
            var entity = GetEntity(entityGuid);
            entity.ApplyWithoutNotice(change);
            RaiseInvalidated(entity, false);
        }

        public void SetEventFilter(List<EventType> eventTypes)
        {
            eventFilter = new HashSet<EventType>(eventTypes);
        }

        /// <summary>Delivers an event to the listeners whose filter asks for its type.</summary>
        public void RaiseEvent(Event engineEvent)
        {
            if (eventFilter.Contains(engineEvent.EventType))
            {
                EventReceived?.Invoke(this, new EventReceivedEventArgs(engineEvent));
            }
        }

        internal void RaiseInvalidated(Entity entity, bool isLocalUpdate)
        {
            EntitiesInvalidated?.Invoke(this, new EntitiesInvalidatedEventArgs(new List<EntityUpdateInfo> { new EntityUpdateInfo(entity.Guid, entity.EntityType) }, isLocalUpdate));
        }
    }

    public class EventReceivedEventArgs : EventArgs
    {
        public EventReceivedEventArgs(Event engineEvent)
        {
            Event = engineEvent;
        }

        public Event Event { get; }

        public EventType EventType => Event.EventType;

        public Guid SourceGuid => Event.SourceGuid;
    }
}
