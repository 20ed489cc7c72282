namespace Telvonex.OptimizerCommon.Util
{
#pragma warning disable 1591
    /// <summary>
    /// Settings store; isUserSpecific chooses between per-user and shared values, and reads fall
    /// back to the given default.
    /// </summary>
    internal interface IRegistryService
    {
        /// <summary>
        /// Reads a string from registry.
        /// </summary>
        string ReadString(string name, string defaultValue, bool isUserSpecific = false);

        void WriteString(string name, string value, bool isUserSpecific = false);

        bool ReadBool(string name, bool defaultValue, bool isUserSpecific = false);

        void WriteBool(string name, bool boolean, bool isUserSpecific = false);

        void DeleteValue(string name, bool isUserSpecific = false);
    }
}
