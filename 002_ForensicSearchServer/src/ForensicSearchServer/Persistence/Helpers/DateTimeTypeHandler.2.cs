using Telvonex.ApplicationTracking;
using Dapper;
using System;
using System.Data;

namespace ForensicSearchServer.Persistence.Helpers
{
    /// <summary>
    /// Dapper handler that tags every DateTime read from the database as UTC, because the datetime
    /// column keeps no kind information.
    /// </summary>
    public class DateTimeTypeHandler : SqlMapper.TypeHandler<DateTime>
    {
        public override void SetValue(IDbDataParameter parameter, DateTime value)
        {
              
            // Written unchanged; the kind of the value is not converted, so callers must pass UTC
            // for reads to come back correct.
            parameter.Value = value;
        }

        public override DateTime Parse(object value)
        {
            return DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc);
        }
    }
}
