/*
 * Enums for code annotations: implicit-use kinds and targets as bit flags, assertion conditions
 * numbered 0 to 3, and collection access as flags. The Default use kind is 1|2|4 = 7.
 */
using System;

namespace Norrorel.Framework.Frontend.Annotations;

[Flags]
public enum ImplicitUseKindFlags
{
    Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
    Access = 1,
    Assign = 2,
    InstantiatedWithFixedConstructorSignature = 4,
    InstantiatedNoFixedConstructorSignature = 8,
}

[Flags]
public enum ImplicitUseTargetFlags
{
    Default = Itself,
    Itself = 1,
    Members = 2,
    WithMembers = Itself | Members,
    WithInheritors = 4,
}

public enum AssertionConditionType
{
    IS_TRUE,
    IS_FALSE,
    IS_NULL,
    IS_NOT_NULL,
}

[Flags]
public enum CollectionAccessType
{
    None = 0,
    Read = 1,
    ModifyExistingContent = 2,
    /// <summary>
    /// Value 6, so HasFlag(ModifyExistingContent) is also true for it.
    /// </summary>
    UpdatedContent = ModifyExistingContent | 4,
}
