using ForensicSearchServer.Persistence.Contracts;
using ForensicSearchServer.Persistence.Helpers;

namespace ForensicSearchServer.Persistence.Handlers
{
    /// <summary>
    /// Reads and writes camera data rows; every operation comes from the generic base handler, and
    /// this class only fixes the row type.
    /// </summary>
    public class CameraDataObjectHandler : DbHandler<ForensicSearchServer.Persistence.Models.CameraDataObjectModel>
    {
        public CameraDataObjectHandler(IConnectionFactory factory) : base(factory)
        {


        }
    }
}
