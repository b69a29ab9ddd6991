using System;

namespace Bestmix.Domain.Enums;

/// <summary>
/// Stored as a byte, with values from 0 to 5.
/// </summary>
[Flags]
public enum CustomCopyType : byte
{
    None = 0,
    CopyRecipeToRation = 1,
    CopyFromEntity = 2,
    CopyClusterToExisting = 3,
    RecipeCopyCustomerSpecificClusterToNewGeneral = 4,
    RecipeCopyToExistingWithUpdatingSubRecipes = 5
}
