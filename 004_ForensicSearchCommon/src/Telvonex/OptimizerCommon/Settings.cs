using Telvonex.OptimizerCommon.Util;

namespace Telvonex.OptimizerCommon
{
    /// <summary>
    /// Application settings stored in the registry.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Machine-wide location, since the reads below do not pass isUserSpecific.
        /// </summary>
        static IRegistryService registryService = new RegistryService("SOFTWARE\\Telvonex Communications\\TELVONEX Security Center Plugins");

        /// <summary>
        /// True if collection of usage data should be enabled
        /// </summary>
        public static bool UsageDataCollectionEnabled => registryService.ReadBool("UsageDataCollection", false);
    }
}
