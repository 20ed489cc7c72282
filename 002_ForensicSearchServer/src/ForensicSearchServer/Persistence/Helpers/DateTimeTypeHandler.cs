/*
 * Dapper type handler, registered process-wide by the DbManager constructor, that marks every
 * DateTime read from the database as UTC. Values written to parameters pass through unchanged.
 */
using Dapper;
using System;
using System.Data;

namespace ForensicSearchServer.Persistence.Helpers
{
    /// <summary>
    /// The class to handle DateTime values on Sql command parameters and query results. 
    /// Sets the DateTimeKind to UTC when reading a DateTime value from the database.
    /// </summary>
    public class DateTimeTypeHandler : SqlMapper.TypeHandler<DateTime>
    {
        /// <summary>
        /// Sets the given DateTime value on the given SQL command parameter
        /// </summary>
        /// <param name="parameter">SQLCommand parameter</param>
        /// <param name="value">DateTime value to be passed in SQLCommand parameter</param>
        public override void SetValue(IDbDataParameter parameter, DateTime value)
        {
            // The value is sent as is, so its Kind is never converted: a local time is stored as
            // its local clock reading.
            parameter.Value = value; // value is a DateTime value
        }

        /// <summary>
        /// Parses an DateTime value from a given database value
        /// </summary>
        /// <param name="value">Database Value</param>
        /// <returns>DateTime value</returns>
        public override DateTime Parse(object value)
        {
            // Only the Kind changes, never the ticks, so a stored 10:00 comes back as 10:00 UTC. A
            // non-DateTime value makes the cast throw.
            return DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc);
        }
    }
}
