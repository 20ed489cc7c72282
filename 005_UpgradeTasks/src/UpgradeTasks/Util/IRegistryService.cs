using Microsoft.Win32;

namespace UpgradeTasks.Util
{
    /// <summary>
    /// Every member takes isUserSpecific, false by default, meaning machine-wide. Implementations
    /// log failures rather than throw.
    /// </summary>
    internal interface IRegistryService
    {
        string ReadString(string name, string defaultValue, bool isUserSpecific = false);
        void WriteString(string name, string value, bool isUserSpecific = false);
        bool ReadBool(string name, bool defaultValue, bool isUserSpecific = false);
        void WriteBool(string name, bool boolean, bool isUserSpecific = false);
        void DeleteValue(string name, bool isUserSpecific = false);
    }
}
