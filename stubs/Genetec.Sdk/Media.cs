// Stand-in for the host system's SDK media types: what the camera stand-in has recorded, as the
// device would have sent it. Not the host's code.
using System;

namespace Genetec.Sdk.Media
{
    public class MetadataRecord
    {
        public MetadataRecord(DateTime timestamp, string data)
        {
            Timestamp = timestamp;
            Data = data;
        }

        public DateTime Timestamp { get; }

        public string Data { get; }
    }

    public class VideoFrame
    {
        public VideoFrame(DateTime timestamp, byte[] image)
        {
            Timestamp = timestamp;
            Image = image;
        }

        public DateTime Timestamp { get; }

        public byte[] Image { get; }
    }
}
