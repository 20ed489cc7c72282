using System;
using System.Drawing;
using ForensicSearchCommon;
using Genetec.Sdk.Plugin;

namespace ForensicSearchServer
{
    public class ForensicSearchPluginDescriptor : PluginDescriptor
    {
        public override string Description => "This is the TELVONEX Forensic Search plugin";

        public override string Name => "TELVONEX Forensic Search";

        public override Guid PluginGuid => Globals.ForensicSearchPluginGuid;

        public override Bitmap SmallImage => new Bitmap(Resource.ForensicSearchServer_24x24);

        public override Bitmap LargeImage => new Bitmap(Resource.ForensicSearchServer_24x24);

        /// <summary>
        /// Only one instance of this role is allowed.
        /// </summary>
        public override bool IsSingleInstance => true;

        public override string SpecificDefaultConfig
        {
            get
            {
                // New roles start with the same default config that LoadPluginConfiguration falls
                // back to.
                return Genetec.Sdk.Entities.Utilities.SerializationHelper.SerializeToString(PluginConfig.GetDefaultConfig());
            }
        }
    }
}
