using Genetec.Sdk.Diagnostics.Logging.Core;
using Telvonex.LoggerRegistryConfig;

namespace SDKHelper.Logging
{
    /// <summary>
    /// Hands the shared log's lines on to the host's logger; debug lines only when asked for.
    /// </summary>
    public class SecurityCenterLogger : ILogWriter
    {
        private readonly Logger logger = Logger.CreateClassLogger(typeof(SecurityCenterLogger));
        private readonly bool includeDebug;

        public SecurityCenterLogger(bool includeDebug)
        {
            this.includeDebug = includeDebug;
        }

        public void Write(string level, string message)
        {
            if (level == "ERROR")
            {
                logger.TraceError(message);
            }
            else if (level == "WARN")
            {
                logger.TraceWarning(message);
            }
            else if (includeDebug)
            {
                logger.TraceDebug(message);
            }
        }
    }
}
