namespace Norrorel.Framework.Properties;

/// <summary>
/// IS_TRUE is 0, so a default value of this type means IS_TRUE.
/// </summary>
public enum AssertionConditionType
{
    IS_TRUE = 0,
    IS_FALSE,
    IS_NULL,
    IS_NOT_NULL
}

/// <summary>
/// Indicates how method, constructor invocation, or property access
/// over collection type affects the contents of the collection.
/// Use <see cref="CollectionAccessType"/> as a bit mask
/// </summary>
[System.Flags]
public enum CollectionAccessType
{
    None = 0,
    Read = 1,
    ModifyExistingContent = 2,
    /// <summary>
    /// Contains the ModifyExistingContent bit, so a test for ModifyExistingContent also matches
    /// UpdatedContent (2 | 4 = 6).
    /// </summary>
    UpdatedContent = ModifyExistingContent | 4
}

[System.Flags]
public enum ImplicitUseKindFlags
{
    /// <summary>
    /// Default is defined before its members but evaluates to 1 | 2 | 4 = 7.
    /// </summary>
    Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
    Access = 1,
    Assign = 2,
    InstantiatedWithFixedConstructorSignature = 4,
    InstantiatedNoFixedConstructorSignature = 8
}

/// <summary>
/// Specify what is considered to be used implicitly when marking
/// type or member.
/// </summary>
[System.Flags]
public enum ImplicitUseTargetFlags
{
    /// <summary>
    /// Default equals Itself, which is 1, and does not include Members.
    /// </summary>
    Default = Itself,
    Itself = 1,
    Members = 2,
    WithMembers = Itself | Members
}
