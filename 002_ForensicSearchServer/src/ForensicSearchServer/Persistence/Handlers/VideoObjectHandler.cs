/*
 * Binds the generic handler to the VideoObjectModel table without adding any behaviour of its own.
 */
using ForensicSearchServer.Persistence.Contracts;
using ForensicSearchServer.Persistence.Models;

namespace ForensicSearchServer.Persistence.Handlers
{
    public class VideoObjectHandler:DbHandler<VideoObjectModel>
    {
        public VideoObjectHandler(IConnectionFactory factory) : base(factory) { }
    }
}
