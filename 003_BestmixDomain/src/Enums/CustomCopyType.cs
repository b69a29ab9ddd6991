using System;

namespace Bestmix.Domain.Enums;

/// <summary>
/// Stored as a byte, with values from 0 to 11.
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
    SpecifcationCopy = 10,
    // The copy-to-existing page sets this when the user picks the plain recipe copy action.
    CopyFormulaToFormula = 11
}
