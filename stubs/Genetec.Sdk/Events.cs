// Stand-in for the host system's SDK events and the managers that raise them and apply updates.
// Not the host's code.
using System;

namespace Genetec.Sdk.Events
{
    public class Event
    {
        public Event(EventType eventType, Guid sourceGuid, DateTime timestamp)
        {
            EventType = eventType;
            SourceGuid = sourceGuid;
            Timestamp = timestamp;
        }

        public EventType EventType { get; }

        public Guid SourceGuid { get; }

        public DateTime Timestamp { get; }
    }

    public class CustomEventInstance : Event
    {
        public CustomEventInstance(Guid sourceGuid, int customEventId, string message, DateTime timestamp)
            : base(EventType.CustomEvent, sourceGuid, timestamp)
        {
            Id = new CustomEventId(customEventId);
            Message = message;
        }

        public CustomEventId Id { get; }

        public string Message { get; }
    }

    public struct CustomEventId
    {
        public CustomEventId(int eventId)
        {
            EventId = eventId;
        }

        public int EventId { get; }
    }
}

namespace Genetec.Sdk.Workflows
{
    using Genetec.Sdk.Events;

    public class ActionManager
    {
        private readonly Engine engine;

        internal ActionManager(Engine engine)
        {
            this.engine = engine;
        }

        public void TriggerCustomEvent(Guid sourceGuid, int customEventId, string message)
        {
            engine.RaiseEvent(new CustomEventInstance(sourceGuid, customEventId, message, DateTime.UtcNow));
        }
    }

    public class TransactionManager
    {
        private readonly object transactionLock = new object();

        /// <summary>Runs the update as one transaction; updates run one after another.</summary>
        public void QueueUpdate(Action update)
        {
            lock (transactionLock)
            {
                update();
            }
        }
    }
}
