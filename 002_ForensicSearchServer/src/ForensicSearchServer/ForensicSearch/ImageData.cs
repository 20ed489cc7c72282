/*
 * Holds image bytes together with an integer database Id; both can be changed after construction.
 */
namespace ForensicSearchServer.ForensicSearch
{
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
