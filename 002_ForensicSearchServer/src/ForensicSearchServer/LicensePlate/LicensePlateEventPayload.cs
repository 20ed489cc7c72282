/*
 * Parses a flat "key : value" text payload into a plate text and a capture timestamp, with no
 * further validation of either.
 */
using System;
using System.Collections.Generic;

namespace ForensicSearchServer.LicensePlate
{
    class LicensePlateEventPayload
    {
        public string LicensePlate { get; set; }
        public string Timestamp { get; set; }

        /// <summary>
        /// Splits the input on ", " into pairs and splits each pair at its first " : ". Pieces
        /// without that separator are skipped, and a repeated key keeps its last value. For
        /// example, "text : ABC123, speed : 40" gives plate ABC123 and an empty timestamp.
        /// </summary>
        public static bool TryDeserialize(string input, out LicensePlateEventPayload payload)
        {
            try
            {
                Dictionary<string, string> dict = new Dictionary<string, string>();
                string[] pairs = input.Split(new[] { ", " }, StringSplitOptions.None);

                foreach (string pair in pairs)
                {
                    string[] parts = pair.Split(new[] { " : " }, 2, StringSplitOptions.None);
                    if (parts.Length == 2)
                    {
                        string key = parts[0].Trim();
                        string value = parts[1].Trim();
                        dict[key] = value;
                    }
                }

                payload = new LicensePlateEventPayload();
                payload.LicensePlate = dict.ContainsKey("text") ? dict["text"] : string.Empty;
                payload.Timestamp = dict.ContainsKey("capture_timestamp") ? dict["capture_timestamp"] : string.Empty;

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
