/*
 * Adds ToByteArray, which converts an Image to a byte array through ImageConverter.
 */
using System.Drawing;

namespace ForensicSearchServer.Reports
{
    public static class ImageExtensions
    {
        public static byte[] ToByteArray(this Image image)
        {
            ImageConverter converter = new ImageConverter();
            return (byte[])converter.ConvertTo(image, typeof(byte[]));
        }
    }
}
