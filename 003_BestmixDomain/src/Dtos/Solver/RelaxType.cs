namespace Bestmix.Domain.Dtos.Solver;

/// <summary>
/// Kinds of constraint the solver may relax. The values are implicit starting at 0, so inserting a
/// member shifts every later number.
/// </summary>
public enum RelaxType
{
	None,
	IngredientInactive,
	NutrientTarget,
	Total,
	Material,
	Lot,
	ProductionMinimum,
	MaxCapacity,
	StepValue,
	/// <summary>
	/// Nutrient constraints come in groups of four bases (Absolute, OnProduct, OnDM, OnRef),
	/// repeated for the plain, Basis and Concentrate variants.
	/// </summary>
	NutrientConstraintAbsolute,
	NutrientConstraintOnProduct,
	NutrientConstraintOnDM,
	NutrientConstraintOnRef,
	NutrientConstraintInConcentrate,
	NutrientConstraintAbsoluteBasis,
	NutrientConstraintOnProductBasis,
	NutrientConstraintOnDMBasis,
	NutrientConstraintOnRefBasis,
	NutrientConstraintAbsoluteConcentrate,
	NutrientConstraintOnProductConcentrate,
	NutrientConstraintOnDMConcentrate,
	NutrientConstraintOnRefConcentrate,
	ConcentrateRatioNutrientConstraint,
	ConsolidatedMaterial,
	/// <summary>
	/// Each internal and external material-constraint kind has its own member, so relaxations can
	/// be reported per kind.
	/// </summary>
	InternalMaterialConstraintSum,
	InternalMaterialConstraintMainSum,
	InternalMaterialConstraintRatio,
	InternalMaterialConstraintMainRatio,
	InternalMaterialConstraintMainComb,
	InternalMaterialConstraintMainNutrientContribution,
	ExternalMaterialConstraintSum,
	ExternalMaterialConstraintRatio,
	ExternalMaterialConstraintComb,
	DeclarationConstraintMinMax,
	DeclarationConstraintNonWaterMinMax,
	DeclarationConstraintPriority,
	ProductionRule
}
