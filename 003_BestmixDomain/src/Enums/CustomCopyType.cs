using System;

namespace Bestmix.Domain.Enums;

/// <summary>
/// Stored as a byte, with values from 0 to 10.
/// </summary>
[Flags]
public enum CustomCopyType : byte
{
    None = 0,
    CopyRecipeToRation = 1,
    CopyFromEntity = 2,
    CopyClusterToExisting = 3,
    RecipeCopyCustomerSpecificClusterToNewGeneral = 4,
    RecipeCopyToExistingWithUpdatingSubRecipes = 5,
    // Kinds the copy wizard pages branch on.
    SelectiveCopyToNew = 6,
    CConly = 7,
    Reconstitution = 8,
    ToTemplate = 9,
    SpecifcationCopy = 10
}
