/*
 * Resets cost, price list, weight and production settings on a formula so they are not carried
 * over. Extra recipe and ration fields are cleared by type, and concentrate fields only when the
 * ration is formulated as concentrate.
 */
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;

namespace Bestmix.Business.Helpers.Formulas;

public class FormulaSelectiveCopyHelper
{

	public FormulaSelectiveCopyHelper()
	{
	}

	/// <summary>
	/// The formula must not be null; the first assignment would throw. Booleans are reset to false,
	/// because they cannot take null.
	/// </summary>
	public void ClearSettings(Formula formula)
	{
		formula.FormulaIngredientPricelistId = null;
		formula.BatchWeight = null;
		formula.VisualBatchWeight = null;
		formula.ProductionCost = null;
		formula.VisualProductionCost = null;
		formula.Margin = null;
		formula.VisualMargin = null;
		formula.AddedCost = null;
		formula.VisualAddedCost = null;
		formula.AutocorrectHighestAmount = false;
		if (formula is Recipe recipe)
		{
			recipe.MaterialPriceListId = null;
			recipe.InclusionRate = null;
			recipe.InclusionRateDM = null;
			recipe.SaveAsIngredientId = null;
			recipe.FeedingRateTypeName = null;
			recipe.FeedingRateValue = null;
			recipe.VisualFeedingRate = null;
			recipe.VisualFeedingRateDM = null;
			recipe.SwingPeriod = null;
			recipe.SwingUseConstraints = false;
			recipe.Scrap = null;
			recipe.ApplyProductionParameters = false;
		}

		if (formula is Ration ration)
		{
			ration.TotalWeight = null;
			// Concentrate settings of a ration not formulated as concentrate are kept.
			if (ration.FormulateAsConcentrate)
			{
				ration.AddedCostConcentrate = null;
				ration.VisualAddedCostConcentrate = null;
				ration.ConcentrateRecipeId = null;
				ration.FormulaConcentrateIngredientPricelistId = null;
			}
		}
	}
}
