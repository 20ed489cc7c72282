using System;
using Telvonex.LoggerRegistryConfig;
using Microsoft.Win32;

namespace Telvonex.OptimizerCommon.Util
{
    /// <summary>
    /// Wraps one registry key path, opened under either the current user or the local machine hive.
    /// Every failure is logged at debug level and never reaches the caller.
    /// </summary>
    public class RegistryService : IRegistryService
    {
        /// <summary>
        /// Subkey path relative to the hive root, shared by every read, write and delete.
        /// </summary>
        private string baseKeyPath;

        public RegistryService(string path)
        {
            baseKeyPath = path;
        }
        
        /// <summary>
        /// Reads a string from the registry
        /// </summary>
        /// <param name="name">The string's name</param>
        /// <param name="defaultValue">The default string's value</param>
        /// <returns>The value found in the registry, or the defaultValue on error</returns>
        public string ReadString(string name, string defaultValue, bool isUserSpecific = false)
        {
            string returnValue = defaultValue;
            try
            {
                // Reads open the key in the process's default view, so writes go to both machine
                // views to be found from either bitness.
                using RegistryKey regKey = isUserSpecific ? Registry.CurrentUser.OpenSubKey(baseKeyPath) : Registry.LocalMachine.OpenSubKey(baseKeyPath);
                if (regKey != null)
                {
                    // A missing value yields defaultValue. A non-string value makes the cast
                    // throw, and the catch below keeps defaultValue.
                    returnValue = (string)regKey.GetValue(name, defaultValue);
                }
            }
            catch (Exception e)
            {
                // returnValue still holds defaultValue here, because the assignment above never
                // completed.
                Log.Debug(string.Format("Failed to read {0} value (using default: {1}) ex {2}", name, returnValue.ToString(), e));
            }

            return returnValue;
        }

        /// <summary>
        /// Writes a string to the registry
        /// </summary>
        /// <param name="name">The string's name</param>
        /// <param name="value">The string's value</param>
        public void WriteString(string name, string value, bool isUserSpecific = false)
        {
            try
            {
                // The user hive is not split into 32- and 64-bit views, so one write there is
                // enough.
                if (isUserSpecific)
                {
                    RegistryHive hive = RegistryHive.CurrentUser;

                    // Write string
                    using (var key = GetAppKey(hive, RegistryView.Default)) key.SetValue(name, value, RegistryValueKind.String);
                }
                else
                {
                    // Machine-wide values are written to both views so that 32-bit and 64-bit
                    // readers see the same setting.
                    RegistryHive hive = RegistryHive.LocalMachine;

                    // Write to Reg32 registry
                    using (var key = GetAppKey(hive, RegistryView.Registry32)) key.SetValue(name, value, RegistryValueKind.String);

                    // A 32-bit OS has only one view, so the 64-bit write is skipped there.
                    if (Environment.Is64BitOperatingSystem)
                    {
                        // Write to Reg64 registry
                        using (var key = GetAppKey(hive, RegistryView.Registry64)) key.SetValue(name, value, RegistryValueKind.String);
                    }
                }
            }
            catch (Exception e)
            {
                // If the 32-bit write throws, the 64-bit write is never attempted and the caller
                // is not told.
                Log.Debug(string.Format("Failed to write {0} value ex {1}", name, e));
            }
        }

        /// <summary>
        /// Reads a boolean from the registry
        /// </summary>
        /// <param name="name">The boolean's name</param>
        /// <param name="defaultValue">The default boolean's value</param>
        /// <returns>The value found in the registry, or the defaultValue on error</returns>
        public bool ReadBool(string name, bool defaultValue, bool isUserSpecific = false)
        {
            bool returnValue = defaultValue;
            try
            {
                using RegistryKey regKey = isUserSpecific ? Registry.CurrentUser.OpenSubKey(baseKeyPath) : Registry.LocalMachine.OpenSubKey(baseKeyPath);
                if (regKey != null)
                {
                    // Accepts only a DWORD value; any nonzero number counts as true. A string or
                    // other kind fails the int cast and falls back to defaultValue.
                    returnValue = (int)regKey.GetValue(name, 0/*false*/) != 0;
                }
            }
            catch (Exception e)
            {
                Log.Debug(string.Format("Failed to read {0} value (using default: {1}) ex {2}", name, returnValue.ToString(), e));
            }

            return returnValue;
        }

        /// <summary>
        /// Writes a boolean to the registry
        /// </summary>
        /// <param name="name">The boolean's name</param>
        /// <param name="boolean">The boolean's value</param>
        public void WriteBool(string name, bool boolean, bool isUserSpecific = false)
        {
            try
            {
                // Stored as a DWORD 1 or 0 to match the nonzero test in ReadBool.
                int value = boolean ? 1 : 0;

                if (isUserSpecific)
                {
                    RegistryHive hive = RegistryHive.CurrentUser;

                    // Write int
                    using (var key = GetAppKey(hive, RegistryView.Default)) key.SetValue(name, value, RegistryValueKind.DWord);
                }
                else
                {
                    RegistryHive hive = RegistryHive.LocalMachine;

                    // Write to Reg32 registry
                    using (var key = GetAppKey(hive, RegistryView.Registry32)) key.SetValue(name, value, RegistryValueKind.DWord);

                    if (Environment.Is64BitOperatingSystem)
                    {
                        // Write to Reg64 registry
                        using (var key = GetAppKey(hive, RegistryView.Registry64)) key.SetValue(name, value, RegistryValueKind.DWord);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Debug(string.Format("Failed to write {0} value ex {1}", name, e));
            }
        }

        /// <summary>
        /// Deletes a value from the registry
        /// </summary>
        /// <param name="name">The name of the value that should be deleted from the registry</param>
        public void DeleteValue(string name, bool isUserSpecific = false)
        {
            try
            {
                // DeleteValue throws when the name is absent. Because the catch is shared, a value
                // missing from the 32-bit view means the 64-bit delete is skipped.
                if (isUserSpecific)
                {
                    RegistryHive hive = RegistryHive.CurrentUser;
                    using (var key = GetAppKey(hive, RegistryView.Default)) key.DeleteValue(name);
                }
                else
                {
                    RegistryHive hive = RegistryHive.LocalMachine;

                    // Delete from Reg32 registry
                    using (var key = GetAppKey(hive, RegistryView.Registry32)) key.DeleteValue(name);

                    if (Environment.Is64BitOperatingSystem)
                    {
                        // Delete from Reg64 registry
                        using (var key = GetAppKey(hive, RegistryView.Registry64)) key.DeleteValue(name);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Debug(string.Format("Failed to delete value: \"{0}\" ex {1}", name, e));
            }
        }

        /// <summary>
        /// Opens the key for writing, creating it (with any missing parents) if it does not exist.
        /// Machine-wide keys need rights to write under the local machine hive. The caller disposes
        /// the returned key.
        /// </summary>
        public RegistryKey GetAppKey(RegistryHive registryHive, RegistryView registryView)
        {
            using var baseKey = RegistryKey.OpenBaseKey(registryHive, registryView);
            return baseKey.CreateSubKey(baseKeyPath, writable: true);
        }
    }
}
