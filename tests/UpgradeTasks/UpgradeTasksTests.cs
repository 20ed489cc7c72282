/*
 * Runs the upgrade executable under mono as a child process and points it, through environment
 * variables, at a per-test temporary folder that holds a service-state file and a directory tree
 * read as the registry. Each test writes the service state and registers versions with their
 * config files, runs an action with or without /silent, and then checks the exit code, the service
 * file and the config files. Exit codes are read as signed bytes, so 255 reads as -1. Dispose
 * deletes the whole folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests.UpgradeTasks
{
    /// <summary>
    /// Runs UpgradeTasks.exe as the installer does, against a service stand-in folder and a
    /// registry folder of its own (needs a display: run-tests starts the tests under xvfb-run).
    /// </summary>
    public class UpgradeTasksProgramTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own fresh folders.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "upgradetasks-" + Guid.NewGuid().ToString("N"));
        private string Services => Path.Combine(root, "services");
        private string RegistryRoot => Path.Combine(root, "registry");

        public UpgradeTasksProgramTests()
        {
            Directory.CreateDirectory(Services);
            Directory.CreateDirectory(RegistryRoot);
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        private void InstallService(string state)
        {
            // The file holds the start mode and the state, such as "Automatic Running", which the
            // executable reads and rewrites.
            File.WriteAllText(Path.Combine(Services, "GenetecServer"), state);
        }

        private string ServiceState => File.ReadAllText(Path.Combine(Services, "GenetecServer"));

        /// <summary>Registers a Security Center version whose install folder holds the config file.</summary>
        private string AddVersion(string version, bool withConfigFile = true)
        {
            // The trailing slash matters because the config path is built by plain string
            // concatenation.
            var installDir = Path.Combine(root, "gsc" + version) + "/";
            Directory.CreateDirectory(installDir + "ConfigurationFiles");
            var config = installDir + "ConfigurationFiles/Lnk.Reporting.config";
            if (withConfigFile)
            {
                // Both elements start with AutoFlushBuffer="1", and AfterInstall is expected to
                // set both to "0".
                File.WriteAllText(config, "<Log AutoFlushBuffer=\"1\" Name=\"a\"/><Other AutoFlushBuffer=\"1\"/>");
            }
            // Registry keys are nested directories whose values live in values.xml; InstallDir is
            // what the executable follows to the config file.
            var key = Path.Combine(RegistryRoot, "LocalMachine", "software", "wow6432node", "genetec", "security center", version);
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"),
                "<values><value name=\"InstallDir\" type=\"string\">" + installDir + "</value></values>");
            return config;
        }

        private int Run(params string[] args)
        {
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpgradeTasks.exe") + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false,
            };
            start.EnvironmentVariables["SERVICE_STANDIN_DIR"] = Services;
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = RegistryRoot;
            // Lets the lowercase key path match regardless of case.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(start))
            {
                Assert.True(process.WaitForExit(120000));
                // The exit code is cast to byte and then sbyte, so 254 becomes -2 and 255 becomes
                // -1, while 0 and 1 stay as they are.
                return (sbyte)(byte)process.ExitCode;
            }
        }

        [Fact]
        public void NoActionOrUnknownActionExitsWithMinusOne()
        {
            InstallService("Automatic Running");
            Assert.Equal(-1, Run());
            Assert.Equal(-1, Run("Reinstall", "/silent"));
            Assert.Equal("Automatic Running", ServiceState);
        }

        [Fact]
        public void BeforeUninstallStopsTheRunningService()
        {
            InstallService("Automatic Running");
            Assert.Equal(0, Run("BeforeUninstall", "/silent"));
            Assert.Equal("Automatic Stopped", ServiceState);
        }

        [Fact]
        public void AfterInstallInTheWindowStartsTheServiceAndUpdatesTheLatestConfigFile()
        {
            InstallService("Automatic Stopped");
            var older = AddVersion("5.9");
            // Only 5.10 is changed and backed up while 5.9 keeps its values, so the versions are
            // compared as numbers: as strings, "5.9" would sort after "5.10".
            var latest = AddVersion("5.10");
            Assert.Equal(0, Run("AfterInstall"));
            Assert.Equal("Automatic Running", ServiceState);
            Assert.Equal("<Log AutoFlushBuffer=\"0\" Name=\"a\"/><Other AutoFlushBuffer=\"0\"/>", File.ReadAllText(latest));
            Assert.True(File.Exists(latest + "_backup"));
            Assert.Contains("AutoFlushBuffer=\"1\"", File.ReadAllText(older));
        }

        [Fact]
        public void MissingConfigFileGivesTheConfigErrorInTheWindowAndMinusTwoSilently()
        {
            AddVersion("5.10", withConfigFile: false);
            // The same missing file gives exit code 1 without /silent and -2 with it.
            Assert.Equal(1, Run("AfterInstall"));
            Assert.Equal(-2, Run("AfterInstall", "/silent"));
        }

        [Fact]
        public void DisabledServiceIsLeftAloneAndVerifyNeedsAnInstalledService()
        {
            // With no service file, VerifyEnvironment fails with -2; once the disabled service
            // exists, it succeeds, and AfterUninstall leaves that disabled state unchanged.
            Assert.Equal(-2, Run("VerifyEnvironment", "/silent"));
            InstallService("Disabled Stopped");
            Assert.Equal(0, Run("AfterUninstall", "/silent"));
            Assert.Equal("Disabled Stopped", ServiceState);
            Assert.Equal(0, Run("VerifyEnvironment"));
        }
    }
}
