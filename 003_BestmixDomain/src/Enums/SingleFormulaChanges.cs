using System;

namespace Bestmix.Domain.Enums
{
	/// <summary>
	/// Each member is a distinct bit, so several kinds of change combine with | and are tested with
	/// HasFlag; None (0) means nothing changed. New members need the next unused power of two.
	/// </summary>
	[Flags]
	public enum SingleFormulaChanges
	{
		/// <summary>
		/// none
		/// </summary>
		None,

		/// <summary>
		/// material prices
		/// </summary>
		Prices = 1,

		/// <summary>
		/// material constraints
		/// </summary>
		MaterialConstraints = 2,

		/// <summary>
		/// sub recipe material constraints
		/// </summary>
		SubRecipeMaterialConstraints = 4,

		/// <summary>
		/// nutrient constraints
		/// </summary>
		NutrientConstraints = 8,

		/// <summary>
		/// own materials
		/// </summary>
		OwnMaterials = 16,

		/// <summary>
		/// parameter values
		/// </summary>
		ParameterValues = 32,

		/// <summary>
		/// approval role statuses
		/// </summary>
		ApprovalRoleStatuses = 64,

		/// <summary>
		/// analysis values
		/// </summary>
		AnalysisValues = 128,

		/// <summary>
		/// recipe declaration
		/// </summary>
		RecipeDeclaration = 256,

		/// <summary>
		/// general (change to type etc etc)
		/// </summary>
		General = 512,

		/// <summary>
		/// parameter settings
		/// </summary>
		ParameterSettings = 1024,

		/// <summary>
		/// allergens
		/// </summary>
		Allergens = 2048,

		/// <summary>
		/// claims
		/// </summary>
		Claims = 4096,

		/// <summary>
		/// compositionscrap
		/// </summary>
		CompositionScrapValues = 8192,

		/// <summary>
		/// link values
		/// </summary>
		LinkValues = 16384,

		/// <summary>
		/// swing deviations
		/// </summary>
		SwingDeviations = 32768,

		/// <summary>
		/// Nutrient deviations
		/// </summary>
		NutrientDeviations = 65536,
		// Names the business layer uses for these members (aliases of the members above) and its further kinds.
		Data = 0x20000,
		Changed = 0x40000,
		// The recipe screen marks this after the evaluation optimisation it runs when saving.
		TargetsControlDirty = 0x80000,
		// The recipe parameter screen marks this when a recipe information field (density, scrap,
		// evaporation, inclusion rate, ...) changes.
		Information = 0x100000,
		// The recipe screen's save asks a reason for a composition change when this is marked.
		RecipeComponents = 0x200000,
		// The formula parameter screen marks this when the batch weight or density changes.
		Recipe_OtherProperties = 0x400000,
		// The formula parameter screen marks this so a change made through a server function
		// (price list, reference nutrient, optimise on minimum price, autocorrect highest amount)
		// is backed up; unlike Prices it starts no price handling on save.
		Backup_also_after_RunFinancialEquation_Recipe_UpdateIngredientAmounts_RunIngredientFinancialEquations = 0x800000,
		// The recipe declaration screen marks this when an extra constraint's minimum difference
		// changes and the optimisation status goes back to Loaded.
		LastOptimized = 0x1000000,
		// The recipe declaration screen marks this when a declaration edit is accepted.
		RecalculateAll = 0x2000000,
		// The formula screen marks this after loading the customer parameter values.
		DefinitionChange = 0x4000000,
		// Passed to the material constraint edit notification when the server may have changed any
		// part of the formula (managing sub-recipes).
		Unknown = 0x8000000,
		// Passed to the material constraint edit notification after a composition row function.
		Other = 0x10000000,
		CALCULATE_PRICES = Prices,
		FormulaPrices = Prices,
		OwnMaterialValueChanged = OwnMaterials,
	}
}
