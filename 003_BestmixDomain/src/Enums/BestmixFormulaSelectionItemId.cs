/*
 * Identifies selectable sections of a formula, such as its data, constraints and declarations, by
 * implicit sequential values.
 */
namespace Bestmix.Domain.Enums;

public enum BestmixFormulaSelectionItemId
{
	/// <summary>
	/// Numbering starts at 1 and counts up implicitly, so General is 2, GeneralData 3 and
	/// Composition 9; 0 is not a member.
	/// </summary>
	AllItems = 1,
	General,
	GeneralData,
	Descriptions,
	Memo,
	Parameters,
	InputResultParameters,
	Settings,
	Composition,
	Analysis,
	NutrientConstraints,
	TargetValues,
	GeneralConstraints,
	PreviousSolutionValues,
	ReferenceValues,
	ProductionParameters,
	RecipePriceLists,
	LoadingSheetData,
	FeedingSheetData,
	Library,
	ProductMasters,
	DeclarationSettings,
	RecipeDeclaration,
	ListOfIngredientSettings,
	OtherCompositionConstraints,
	MinimumMaximumMaterialConstraints,
	LowerUpperLimitsMaterialConstraints,
	OtherNutrientConstraints,
	MinimumMaximumNutrientConstraints,
	LowerUpperLimitsNutrientConstraints,
	Allergens,
	Servings,
	Claims,
	Forecast,
	Measures,
	Links,
	PackagingSets,
	ConsolidatedCompositionConstraints,
	MinimumMaximumConsolidatedCompositionConstraints,
	LowerUpperLimitsConsolidatedCompositionConstraints,
	InternalConstraints,
	ConsolidatedInternalConstraints,
	ConsolidatedExternalConstraints,
	MinimumMaximumInternalConstraints,
	LowerUpperLimitsInternalConstraints,
	MinimumMaximumConsolidatedInternalConstraints,
	LowerUpperLimitsConsolidatedInternalConstraints,
	MinimumMaximumConsolidatedExternalConstraints,
	/// <summary>
	/// This is the last member, at value 49. Inserting a member earlier shifts every later value.
	/// </summary>
	LowerUpperLimitsConsolidatedExternalConstraints
}
