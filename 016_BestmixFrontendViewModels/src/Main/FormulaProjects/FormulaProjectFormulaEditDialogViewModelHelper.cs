/*
 * Copies prices changed in a formula project back onto the matching price entries of the formula
 * as it was before editing.
 */
using Autofac;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Dtos;

namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects
{
	internal class FormulaProjectFormulaEditDialogViewModelHelper
	{
		public void SetChangedPrices(Formula initialFormula, FormulaProject formulaProject)
		{
			var initialPrices = initialFormula.Prices;
			formulaProject.Materials.ChangedPrices().ForEach(x =>
			{
				// The lookup key combines the project's pricelist (0 when unset), the material's
				// site, the project's customer and the material id.
				var priceData = new PriceData(formulaProject.IngredientPricelistId.GetValueOrDefault(), x.SiteId, formulaProject.CustomerId, x.MaterialTypedId.Id);
				var originalPrice = initialPrices.GetByDomainKey(priceData.DomainKey); 
				if (originalPrice != null)
				{
					originalPrice.VisualPriceOnProduct = originalPrice.VisualPrice = x.FormulaProjectMaterialPrice.VisualPrice;
					originalPrice.IngredientPriceSiteId = x.FormulaProjectMaterialPrice.IngredientPriceSiteId;
					// A null customer id is stored as -1.
					originalPrice.IngredientPriceCustomerId = x.FormulaProjectMaterialPrice.IngredientPriceCustomerId ?? -1;
				}
			});
		}
	}
}
