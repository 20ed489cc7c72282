using System;
using Newtonsoft.Json;
using Telvonex.OptimizerCommon.Util;

namespace Telvonex.OptimizerCommon.Persistence.Json
{
    /// <summary>
    /// Writes a SafeEnum as its enum name; a name that is not known reads back as the zero value.
    /// </summary>
    internal class SafeEnumConverter<T> : JsonConverter<SafeEnum<T>> where T : struct, Enum
    {
        public override void WriteJson(JsonWriter writer, SafeEnum<T> value, JsonSerializer serializer)
        {
            writer.WriteValue(value.Value.ToString());
        }

        public override SafeEnum<T> ReadJson(JsonReader reader, Type objectType, SafeEnum<T> existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            return Enum.TryParse(reader.Value?.ToString(), out T value) ? new SafeEnum<T>(value) : default;
        }
    }
}
