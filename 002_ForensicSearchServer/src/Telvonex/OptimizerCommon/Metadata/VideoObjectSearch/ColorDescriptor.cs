/*
 * Serializable holder for one known colour, written under the name "Color". The SafeEnum converter
 * does the reading and writing of the value, and the constructor is the one Newtonsoft.Json uses.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

using Telvonex.OptimizerCommon.Persistence.Json;
using Telvonex.OptimizerCommon.Util;

using Newtonsoft.Json;
namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
	[DataContract]
	[Localizable(false)]
	internal class ColorDescriptor
	{
		[JsonConstructor]
		public ColorDescriptor(SafeEnum<KnownColor> knownColor)
		{
			KnownColor = knownColor;
		}

		[DataMember(Name = "Color")]
		[JsonConverter(typeof(SafeEnumConverter<KnownColor>))]
		public SafeEnum<KnownColor> KnownColor { get; set; }
	}
}
