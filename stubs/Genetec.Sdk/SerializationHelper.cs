// Stand-in for the host system's SDK serialization helper: a data-contract XML round trip of the
// role configuration, filters and messages. Not the host's code.
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace Genetec.Sdk.Entities.Utilities
{
    public static class SerializationHelper
    {
        public static string SerializeToString<T>(T value)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var writer = new StringWriter())
            {
                using (var xmlWriter = XmlWriter.Create(writer))
                {
                    serializer.WriteObject(xmlWriter, value);
                }
                return writer.ToString();
            }
        }

        public static T DeserializeFromString<T>(string text)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var reader = XmlReader.Create(new StringReader(text)))
            {
                return (T)serializer.ReadObject(reader);
            }
        }
    }
}
