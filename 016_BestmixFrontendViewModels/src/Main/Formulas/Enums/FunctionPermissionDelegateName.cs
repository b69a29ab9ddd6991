/*
 * Lists the formula function permission checks as enum members, one per function, such as making
 * materials available, merging or replacing sub-recipes, editing materials and showing prices.
 */
namespace Bestmix.Frontend.ViewModels.Main.Formulas.Enums
{
	/// <summary>
	/// Members take the default values 0 to 23 in declaration order, so inserting a member shifts
	/// every later value.
	/// </summary>
	public enum FunctionPermissionDelegateName
	{
		HasFunctionMakeAllAvailable,
		HasFunctionMakeMaterialAvailable,
		HasFunctionMakeMaterialUnAvailable,
		HasFunctionNutrientControl,
		HasFunctionEnzymeEvaluation,
		HasFunctionCreateNewRecipe,
		HasFunctionCreateCustomerSpecificSubRecipe,
		HasFunctionUpdateRecipe,
		HasFunctionMergeToNewSubRecipe,
		HasFunctionMergeToCustomerSpecificSubRecipe,
		HasFunctionMergeToExistingSubRecipe,
		HasFunctionEditMaterial,
		HasFunctionEditIngredientOverlay,
		HasFunctionReplaceByIngredient,
		HasFunctionReplaceByRecipe,
		HasFunctionCopyAndAddSubRecipe,
		HasFunctionCopyAndReplaceSubRecipe,
		HasFunctionRemoveMaterial,
		HasFunctionManageLowerAndUpperLimits,
		HasFunctionShowPrices,
		HasFunctionAddMaterialsProportionally,
		HasFunctionRemoveMaterialsProportionally,
		HasFunctionOptionRootOptimization,
		HasFunctionColumnRootMinMax,
	}
}
