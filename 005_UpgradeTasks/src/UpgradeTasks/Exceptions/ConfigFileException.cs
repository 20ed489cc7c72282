using System;

namespace UpgradeTasks.Exceptions
{
    /// <summary>
    /// Thrown when the Genetec configuration file cannot be found or updated; TaskWindow turns it
    /// into ErrorType.ConfigFileError.
    /// </summary>
    public class ConfigFileException : Exception
    {
        public ConfigFileException(string message)
            : base(message)
        {
        }

        public ConfigFileException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
