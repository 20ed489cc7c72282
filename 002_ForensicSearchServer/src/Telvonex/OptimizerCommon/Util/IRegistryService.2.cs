using System;

namespace Telvonex.OptimizerCommon.Util
{
  /// <summary>
  /// Reads return the given default when the value is absent. isUserSpecific chooses per-user
  /// storage.
  /// </summary>
  internal interface IRegistryService
  {
    string ReadString(string name, string defaultValue, bool isUserSpecific = false);
    void WriteString(string name, String value, bool isUserSpecific = false);
    bool ReadBool(string name, bool defaultValue, bool isUserSpecific = false);
    void WriteBool(string name, bool boolean, bool isUserSpecific = false);
    void DeleteValue(string name, bool isUserSpecific = false);
  }
}
