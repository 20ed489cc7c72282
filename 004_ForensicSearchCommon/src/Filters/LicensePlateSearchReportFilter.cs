using System;
using System.Diagnostics.Contracts;
using System.Runtime.Serialization;

namespace ForensicSearchCommon.Filters
{
    /// <summary>
    /// Both attributes are present, so the filter can be serialized by DataContractSerializer and
    /// by binary serializers. Only the [DataMember] properties travel in the data contract.
    /// </summary>
    [DataContract]
    [Serializable]
    public class LicensePlateSearchReportFilter
    {
        /// <summary>
        /// Whether or not to include the option to include the Images in the results.
        /// </summary>
        [DataMember]
        public bool? IncludeImages { get; set; }

        /// <summary>
        ///     License plate string.
        /// </summary>
        [DataMember]
        public string LicensePlate { get; set; }
        /// <summary>
        /// Whether or not to include the option to exapnd the entries in the table
        /// </summary>
        [DataMember]
        public bool IsLicensePlatesExpanded { get; set; }

        /// <summary>
        /// Whether or not to include the option to  expand the options
        /// </summary>
        [DataMember]
        public bool IsOptionsExpanded { get; set; }
    }
}
