namespace ForensicSearchClient.Service.Events
{
    using System;
    using ForensicSearchCommon;

    /// <summary>
    /// The role configuration as it stands after a change.
    /// </summary>
    public class ConfigEventArgs : EventArgs
    {
        public ConfigEventArgs(PluginConfig newPluginConfig)
        {
            NewPluginConfig = newPluginConfig;
        }

        public PluginConfig NewPluginConfig { get; }
    }
}
