/*
 * Byte-backed origin of a formula view with sixteen members, numbered 0 to 15 in declaration
 * order, so Copy is 9.
 */
namespace Bestmix.Frontend.ViewModels.Enums;

public enum FormulaOpenedFrom : byte
{
    Overview,
    Formula,
    UsageInProject,
    Project,
    CreateProduct,
    Product,
    CreateSubRecipe,
    MergeSubRecipe,
    ManageSubRecipe,
    Copy,
    Multiblend_MainRecipe,
    Multiblend_SubRecipe,
    CopyWizardWithoutSaving,
    NewVersion,
    ManageMsrSrView,
    ManageMsrSrViewRecipeLevelCompsView,
}
