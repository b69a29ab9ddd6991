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
		// The recipe parameter screen marks this when a general information field (density, scrap,
		// swing period, inclusion or feeding rate, price source, save-as ingredient) changes.
		Information = 0x100000,
		CALCULATE_PRICES = Prices,
		FormulaPrices = Prices,
		OwnMaterialValueChanged = OwnMaterials,
	}
}
