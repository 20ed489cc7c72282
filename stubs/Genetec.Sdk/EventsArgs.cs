// Stand-in for the host system's SDK event argument types. Not the host's code.
using System;
using System.Collections.Generic;
using Genetec.Sdk.EventsArgs;
using Genetec.Sdk.Queries;

namespace Genetec.Sdk
{
    public class EntitiesInvalidatedEventArgs : EventArgs
    {
        public EntitiesInvalidatedEventArgs(IList<EntityUpdateInfo> entities, bool isLocalUpdate)
        {
            Entities = entities;
            IsLocalUpdate = isLocalUpdate;
        }

        public IList<EntityUpdateInfo> Entities { get; }

        public bool IsLocalUpdate { get; }
    }
}

namespace Genetec.Sdk.EventsArgs
{
    public class EntityUpdateInfo
    {
        public EntityUpdateInfo(Guid entityGuid, EntityType entityType)
        {
            EntityGuid = entityGuid;
            EntityType = entityType;
        }

        public Guid EntityGuid { get; }

        public EntityType EntityType { get; }
    }

    public class EntitiesRemovedEventArgs : EventArgs
    {
        public EntitiesRemovedEventArgs(IList<EntityUpdateInfo> entities)
        {
            Entities = entities;
        }

        public IList<EntityUpdateInfo> Entities { get; }
    }

    public class ReportQueryReceivedEventArgs : EventArgs
    {
        public ReportQueryReceivedEventArgs(int messageId, ReportQuery query, Guid querySource)
        {
            MessageId = messageId;
            Query = query;
            QuerySource = querySource;
        }

        public int MessageId { get; }

        public ReportQuery Query { get; }

        public Guid QuerySource { get; }
    }

    public class ReportQueryCancelledEventArgs : EventArgs
    {
        public ReportQueryCancelledEventArgs(int messageId, Guid queryId)
        {
            MessageId = messageId;
            QueryId = queryId;
        }

        public int MessageId { get; }

        public Guid QueryId { get; }
    }
}
