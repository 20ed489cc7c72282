/*
 * Data access for the LicensePlateObjectModel table; all its operations come from the generic
 * DbHandler base through the given connection factory.
 */
using ForensicSearchServer.Persistence.Contracts;

namespace ForensicSearchServer.Persistence.Handlers
{
    using Models;

    /// <summary>
    /// Create CRUD operations on LicensePlateObject
    /// </summary>
    public class LicensePlateObjectHandler : DbHandler<LicensePlateObjectModel>
    {
        public LicensePlateObjectHandler(IConnectionFactory factory) : base(factory) { }
    }
}
