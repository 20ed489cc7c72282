/*
 * Shared identifiers and paths for the plugin, with every property rebuilding its value on each
 * read from a fixed literal or the current environment, so nothing is cached. PluginConfig carries
 * the camera list and an event number, and GetDefaultConfig gives its starting state.
 */
using System;
using System.Collections.Generic;

namespace ForensicSearchCommon
{
    public static class Globals
    {
        public static Guid ForensicSearchPluginGuid
        {
            get
            {
                // Parsed from the string on every access, and each read yields an equal Guid.
                return new Guid("{F0976FD7-5542-4725-9169-6AE85ECC554D}");
            }
        }

        public static Guid ForensicSearchReportGuid
        {
            get
            {
                return new Guid("{8DFB3C11-450D-46A3-A42D-750627D48FAF}");
            }
        }

        public static Guid LicensePlateSearchReportGuid
        {
            get
            {
                return new Guid("{5C1E9A62-3F0B-4D7E-9B8A-2E41C7D0F3A9}");
            }
        }

        public static string PluginCommEvent
        {
            get
            {
                return "Forensic Search Plugin CE";
            }
        }

        public static string ApplicationDataFolder
        {
            get
            {
                // Machine-wide data root ending in a backslash, so callers can append a file name
                // directly.
                return System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Northwind Imaging\\NORTHWIND Forensic Search for Genetec\\";//CA appdata
            }
        }

        public static string ApplicationUserDataFolder
        {
            get
            {
                // Per-user counterpart, rooted at the profile folder itself and not at its
                // application data folder.
                return System.Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "\\Northwind Imaging\\NORTHWIND Forensic Search for Genetec\\";
            }
        }
    }

    public class PluginConfig
    {
        /// <summary>
        /// GetDefaultConfig sets this to an empty list, while a plain constructor leaves it null.
        /// </summary>
        public List<Guid> CameraList { get; set; }
        public int CommunicationEvent { get; set; }

        /// <summary>
        /// Starts with an empty camera list, which the managers and the query handling read.
        /// </summary>
        public static PluginConfig GetDefaultConfig()
        {
            return new PluginConfig { CameraList = new List<Guid>() };
        }

    }
}
