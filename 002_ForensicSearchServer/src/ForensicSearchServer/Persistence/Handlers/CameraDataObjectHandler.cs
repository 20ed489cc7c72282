/*
 * Data access for the CameraDataObjectModel table; all its operations come from the generic
 * DbHandler base through the given connection factory.
 */
using ForensicSearchServer.Persistence.Contracts;

namespace ForensicSearchServer.Persistence.Handlers
{
    using Models;

    /// <summary>
    /// Create CRUD operations on CameraDataObject
    /// </summary>
    public class CameraDataObjectHandler: DbHandler<CameraDataObjectModel>
    {
        public CameraDataObjectHandler(IConnectionFactory factory) : base(factory) { }
    }
}
