using System.Collections.Generic;

namespace ForensicSearchServer.LicensePlate
{
    /// <summary>
    /// Parses messages shaped like "text : ABC123, capture_timestamp : 1700000000000".
    /// </summary>
    internal class LicensePlateEventPayload
    {
        public string LicensePlate { get; set; }
        public string Timestamp { get; set; }
        public static bool TryDeserialize(string input, out LicensePlateEventPayload payload)
        {
            try
            {
                var result = new Dictionary<string, string>();
                // A value that itself contains ", " is split apart and loses everything after that
                // separator.
                var pairs = input.Split(new[] { ", " }, System.StringSplitOptions.None);

                foreach (var pair in pairs)
                {
                    // Splits only at the first " : ", so values may contain that sequence. A later
                    // duplicate key overwrites an earlier one.
                    var parts = pair.Split(new[] { " : " }, 2, System.StringSplitOptions.None);
                    if (parts.Length == 2)
                    {
                        var key = parts[0].Trim();
                        var value = parts[1].Trim();
                        result[key] = value;
                    }
                }
                payload = new LicensePlateEventPayload();
                payload.LicensePlate = result.ContainsKey("text") ? result["text"] : string.Empty;
                payload.Timestamp = result.ContainsKey("capture_timestamp") ? result["capture_timestamp"] : string.Empty;
                // Returns true even when neither key is present. The exception path is reached
                // only for null input.
                return true;
            }
            catch
            {
                payload = null;
                return false;
            }
        }
    }
}
