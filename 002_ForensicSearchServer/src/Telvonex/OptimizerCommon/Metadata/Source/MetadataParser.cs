using System;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Telvonex.OptimizerCommon.Metadata.Analytics;
using Telvonex.OptimizerCommon.Metadata.VideoObjectSearch;

namespace Telvonex.OptimizerCommon.Metadata.Source
{
    internal class MetadataEventArgs : EventArgs
    {
        public MetadataEventArgs(string data, DateTime vmsUtcTime, Item device, object cookie)
        {
            Data = data;
            VmsUtcTime = vmsUtcTime;
            Device = device;
            Cookie = cookie;
        }

        public string Data { get; }

        public DateTime VmsUtcTime { get; }

        public Item Device { get; }

        public object Cookie { get; }
    }

    internal class VideoFrameObjectEventArgs : EventArgs
    {
        public FrameObject FrameObject { get; set; }

        public Item Device { get; set; }

        public string Source { get; set; }
    }

    internal class VideoObjectTreeEventArgs : EventArgs
    {
        public ObjectTree ObjectTree { get; set; }

        public Item Device { get; set; }

        public string Source { get; set; }

        public object Cookie { get; set; }
    }

    internal class SimpleEventDataEventArgs : EventArgs
    {
        public string Data { get; set; }

        public Item Device { get; set; }
    }

    /// <summary>
    /// Reads one metadata packet (ONVIF XML): each analytics Frame gives its objects and object
    /// trees, each notification message a simple event.
    /// </summary>
    internal class MetadataParser
    {
        private const string OnvifSchema = "http://www.onvif.org/ver10/schema";
        private static readonly XmlSerializer FrameSerializer = new XmlSerializer(typeof(Frame));

        public event EventHandler<VideoFrameObjectEventArgs> OnVideoFrameObject;

        public event EventHandler<VideoObjectTreeEventArgs> OnVideoObjectTree;

        public event EventHandler<SimpleEventDataEventArgs> OnSimpleEvent;

        public MetadataContent Parse(string data, DateTime vmsUtcTime, Item device, object cookie)
        {
            var content = new MetadataContent { PacketCount = 1 };
            try
            {
                var document = XDocument.Parse(data);
                foreach (var frameElement in document.Descendants(XName.Get("Frame", OnvifSchema)).ToList())
                {
                    var frame = (Frame)FrameSerializer.Deserialize(frameElement.CreateReader());
                    content.AnalyticsCount++;
                    content.AnalyticsFrameCount++;
                    foreach (var frameObject in frame.ObjectList ?? Enumerable.Empty<FrameObject>())
                    {
                        frameObject.DeviceUtcTime = frame.UtcTime.ToUniversalTime();
                        frameObject.VmsUtcTime = vmsUtcTime;
                        frameObject.Transformation = frame.Transformation;
                        OnVideoFrameObject?.Invoke(this, new VideoFrameObjectEventArgs { FrameObject = frameObject, Device = device, Source = frame.Source });
                    }
                    foreach (var objectTree in frame.ObjectTreeList ?? Enumerable.Empty<ObjectTree>())
                    {
                        content.AnalyticsObjectTreeCount++;
                        OnVideoObjectTree?.Invoke(this, new VideoObjectTreeEventArgs { ObjectTree = objectTree, Device = device, Source = frame.Source, Cookie = cookie });
                    }
                }
                foreach (var message in document.Descendants().Where(e => e.Name.LocalName == "NotificationMessage"))
                {
                    content.EventCount++;
                    OnSimpleEvent?.Invoke(this, new SimpleEventDataEventArgs { Data = message.ToString(), Device = device });
                }
            }
            catch (Exception ex) when (ex is System.Xml.XmlException || ex is InvalidOperationException)
            {
                content.ErrorCount++;
                content.LastError = ex.Message;
            }
            return content;
        }
    }
}
