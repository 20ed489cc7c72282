#pragma warning disable 1591, SA1300

namespace ForensicSearchClient.Properties
{
    using System;

    // ReSharper disable InconsistentNaming

    public enum AssertionConditionType
    {
        /// <summary>
        /// Values are fixed and explicit, so keep them unchanged.
        /// </summary>
        IS_TRUE = 0,
        IS_FALSE = 1,
        IS_NULL = 2,
        IS_NOT_NULL = 3,
    }

    /// <summary>
    /// Determines when implicit use should be assumed.
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default combines Access, Assign and InstantiatedWithFixedConstructorSignature: 1 | 2 | 4
        /// = 7.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        /// <summary>Only entity marked with attribute considered used.</summary>
        Access = 1,
        Assign = 2,
        /// <summary>Type or constructor is marked as used and will be called with fixed constructor signature.</summary>
        InstantiatedWithFixedConstructorSignature = 4,
        /// <summary>Type or constructor is marked as used and will be called with unknown parameters.</summary>
        InstantiatedNoFixedConstructorSignature = 8,
    }

    /// <summary>
    /// Determines the target of implicit use evaluation.
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        Default = Itself,
        /// <summary>Entity marked with attribute is used implicitly.</summary>
        Itself = 1,
        /// <summary>Members of the marked entity are used implicitly.</summary>
        Members = 2,
        /// <summary>
        /// WithMembers is Itself | Members: 1 | 2 = 3.
        /// </summary>
        WithMembers = 3,
    }

    /// <summary>
    /// Indicates how method, constructor invocation, or property access
    /// over collection type complements the collection's contents.
    /// </summary>
    [Flags]
    public enum CollectionAccessType
    {
        None = 0,
        Read = 1,
        ModifyExistingContent = 2,
        /// <summary>
        /// UpdatedContent is 6, which is ModifyExistingContent (2) plus bit 4, so it also includes
        /// ModifyExistingContent.
        /// </summary>
        UpdatedContent = 6,
    }
}
