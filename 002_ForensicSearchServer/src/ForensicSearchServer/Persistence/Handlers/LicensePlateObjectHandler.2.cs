using ForensicSearchServer.Persistence.Contracts;
using ForensicSearchServer.Persistence.Models;

namespace ForensicSearchServer.Persistence.Handlers
{
    /// <summary>
    /// Persistence for plate reads, relying entirely on the generic base handler.
    /// </summary>
    public class LicensePlateObjectHandler : DbHandler<LicensePlateObjectModel>
    {
        public LicensePlateObjectHandler(IConnectionFactory factory)
            : base(factory)
        {
        }
    }
}
