/*
 * Finds and edits the recording product's reporting configuration file. GetLatestConfigFile scans
 * the version-named subkeys under the product's 32-bit registry branch and asks GetConfigFile for
 * an existing config file under each. It keeps the file from the highest version. UpdateConfigFile
 * then backs that file up and rewrites its AutoFlushBuffer attribute to "0".
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Telvonex.LoggerRegistryConfig;
using Microsoft.Win32;
using Telvonex.OptimizerCommon.Util;

namespace UpgradeTasks
{
    internal class GenetecConfigFile
    {
        public static string GetLatestConfigFile()
        {
            var path = @"SOFTWARE\WOW6432Node\Genetec\Security Center\";
            var latestConfigFilePath = "";
            var latestVersion = new Version("0.0");
            try
            {
                using var key = Registry.LocalMachine.OpenSubKey(path);
                if (key != null)
                {
                    var subKeyNames = key.GetSubKeyNames();
                    foreach (var subPath in subKeyNames)
                    {
                        // Only subkey names made of digits, dots and commas, with an optional
                        // leading minus, are treated as version folders; other names are skipped.
                        var regex = new Regex("^-?[0-9][0-9,\\.]+$");
                        var isVersionSubdir = regex.IsMatch(subPath);
                        if (isVersionSubdir)
                        {
                            var configFilePath = GetConfigFile(path + subPath);
                            if (configFilePath != string.Empty)
                            {
                                var currentVersion = Version.Parse(subPath);
                                // Version compares field by field as numbers, so a subkey "5.10"
                                // beats "5.9", which a plain string comparison would get the other
                                // way round.
                                if (currentVersion > latestVersion)
                                {
                                    latestVersion = currentVersion;
                                    latestConfigFilePath = configFilePath;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any registry or parse error ends the scan; the best path found before it is
                // still returned, or an empty string if none was found.
                Log.Debug(string.Format("Failed to read {0}  ex {1}", path, ex));
            }
            return latestConfigFilePath;
        }

        public static void UpdateConfigFile(string configFile)
        {
            Log.Debug("Backup conf file " + configFile);
            // The backup is taken before the read and rewrite and replaces any earlier backup, so
            // the file's state from before this run stays recoverable.
            File.Copy(configFile, configFile + "_backup", true);
            var configFileText = File.ReadAllText(configFile);
            // The file must contain AutoFlushBuffer="; otherwise IndexOf returns -1 and Substring
            // throws before anything is written.
            var fromAttribute = configFileText.Substring(configFileText.IndexOf("AutoFlushBuffer=\""));
            // Finds the quote that closes the value: for AutoFlushBuffer="1" the opening quote is
            // at index 16, the search starts at 17 and stops at 18, so the old attribute is the
            // first 19 characters.
            var indexOfClosingQuote = fromAttribute.IndexOf('\"', fromAttribute.IndexOf('\"') + 1);
            var oldAttribute = fromAttribute.Substring(0, indexOfClosingQuote + 1);
            Log.Debug("Replace " + oldAttribute + " in config file");
            // Replace changes every occurrence of that exact text, not only the first one.
            configFileText = configFileText.Replace(oldAttribute, @"AutoFlushBuffer=""0""");
            File.WriteAllText(configFile, configFileText);
            Log.Debug("Genetec Config File Updated");
        }

        private static string GetConfigFile(string path)
        {
            var registryService = new RegistryService(path);
            var genesisInstallDir = registryService.ReadString("InstallDir", string.Empty);
            if (genesisInstallDir != string.Empty)
            {
                // The install directory is joined to the relative path directly, so it must
                // already end in a backslash for the path to be well formed.
                genesisInstallDir += @"ConfigurationFiles\Lnk.Reporting.config";
                Log.Debug("Config file path " + genesisInstallDir);
                if (File.Exists(genesisInstallDir))
                {
                    return genesisInstallDir;
                }
                Log.Debug("No config file in " + genesisInstallDir);
            }
            else
            {
                Log.Debug("Could not get filepath " + path);
            }
            // An empty string tells the caller there is no usable file; the caller tests for
            // string.Empty.
            return "";
        }
    }
}
