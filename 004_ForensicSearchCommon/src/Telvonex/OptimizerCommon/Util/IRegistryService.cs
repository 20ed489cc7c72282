/*
 * Declares named string and bool reads and writes, plus value deletion, in the registry. Reads
 * fall back to a given default, and each call can target the user-specific location.
 */
namespace Telvonex.OptimizerCommon.Util
{
    /// <summary>
    /// Reads and writes values from/to registry.
    /// </summary>
    public interface IRegistryService
    {
        string ReadString(string name, string defaultValue, bool isUserSpecific = false);

        void WriteString(string name, string value, bool isUserSpecific = false);

        bool ReadBool(string name, bool defaultValue, bool isUserSpecific = false);

        void WriteBool(string name, bool boolean, bool isUserSpecific = false);

        void DeleteValue(string name, bool isUserSpecific = false);
    }
}
