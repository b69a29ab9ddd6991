/*
 * Bit flags for why an ingredient form opened, plus composite masks.
 */
namespace Bestmix.Frontend.ViewModels.Helpers;

[Flags]
public enum IngredientFormOrigin
{
    None = 0,
    Edit = 1,
    Create = 2,
    CopyToNew = 4,
    CopyToNewCustomerSpecific = 8,
    CopyToExisting = 16,
    SaveAsNew = 32,
    SaveAsExisting = 64,
    SampleProcessingUpdateIngredient = 128,
    SampleProcessingCreateNew = 256,
    /// <summary>
    /// Copy is 4 | 8 | 16 = 28 and SaveAs is 32 | 64 = 96, so a nonzero AND with either mask
    /// matches any of its origins.
    /// </summary>
    Copy = CopyToNew | CopyToNewCustomerSpecific | CopyToExisting,
    SaveAs = SaveAsNew | SaveAsExisting,
}
