using ForensicSearchServer.Persistence.Contracts;
using ForensicSearchServer.Persistence.Models;

namespace ForensicSearchServer.Persistence.Handlers
{
    public class VideoObjectHandler: DbHandler<VideoObjectModel>
    {
        /// <summary>
        /// Gives VideoObjectModel the generic handler operations with no extra behaviour.
        /// </summary>
        public VideoObjectHandler(IConnectionFactory factory) : base(factory)
        {
        }
    }
}
