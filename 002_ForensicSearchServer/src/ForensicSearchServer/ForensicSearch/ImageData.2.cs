using Newtonsoft.Json;

namespace ForensicSearchServer.ForensicSearch
{
    /// <summary>
    /// Pairs an image with the id of its database row.
    /// </summary>
    public class ImageData
    {
        public ImageData(int databaseId, byte[] image)
        {
            DatabaseId = databaseId;
            Image = image;
        }

        public byte[] Image { get; set; }
        public int DatabaseId { get; set; }
    }
}
