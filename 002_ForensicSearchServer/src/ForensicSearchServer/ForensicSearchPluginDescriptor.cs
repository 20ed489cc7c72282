/*
 * Describes the plugin to the Security Center platform: its name, description, plugin GUID and
 * icons. It allows more than one instance of the role, and supplies the role's default settings
 * serialized the same way PluginModule reads them back.
 */
namespace ForensicSearchServer
{
    using System;
    using System.Drawing;
    using System.Runtime.CompilerServices;
    using ForensicSearchCommon;
    using Genetec.Sdk.Entities;
    using Genetec.Sdk.Entities.Utilities;
    using Genetec.Sdk.Plugin;

    /// <summary>
    /// Forensic Search Plugin Descriptor.
    /// </summary>
    public class ForensicSearchPluginDescriptor : PluginDescriptor
    {
        /// <summary>
        /// Gets the description of the plugin.
        /// </summary>
        /// <value>The description of the plugin.</value>
        public override string Description
        {
            get { return "This is the Telvonex Forensic Search plugin"; }
        }

        /// <summary>
        /// Gets the name of the plugin.
        /// </summary>
        /// <value>The name of the plugin.</value>
        public override string Name
        {
            get { return "Telvonex Forensic Search"; }
        }

        /// <summary>
        /// Gets the plugin's identifier.
        /// </summary>
        /// <value>The plugin's identifier.</value>
        public override System.Guid PluginGuid
        {
            get
            {
                return Globals.ForensicSearchPluginGuid;
            }
        }

        /// <summary>
        /// Gets the plugin small image. This image be a 24x24 transparent image.
        /// </summary>
        /// <value>The image associated to the contact.</value>
        public override System.Drawing.Bitmap SmallImage
        {
            get
            {
                // Returns a new Bitmap copy on each read, so a caller can dispose it without
                // affecting the shared resource image.
                return new Bitmap(Resource.ForensicSearchServer_24x24);
            }
        }

        /// <summary>
        /// Gets the plugin large image. This image be a 48x48 transparent image and will be used in the security desk UI elements.
        /// </summary>
        /// <value>The image associated to the contact.</value>
        public override System.Drawing.Bitmap LargeImage
        {
            get
            {
                return new Bitmap(Resource.ForensicSearchServer_24x24);
            }
        }

        /// <summary>
        /// Gets a value indicating whether only one instance of the plugin is possible.
        /// </summary>
        /// <value>Whether only one instance of the plugin is possible.</value>
        public override bool IsSingleInstance
        {
            // Returning false lets several roles of this plugin exist at the same time.
            get { return false; }
        }

        /// <summary>
        /// Gets the default configuration.
        /// </summary>
        /// <value>The default configuration.</value>
        public override string SpecificDefaultConfig
        {
            get
            {
                // Uses the same serializer and default as PluginModule.LoadPluginConfiguration, so
                // a new role's settings deserialize to the defaults.
                return SerializationHelper.SerializeToString(PluginConfig.GetDefaultConfig());
            }
        }
    }
}
