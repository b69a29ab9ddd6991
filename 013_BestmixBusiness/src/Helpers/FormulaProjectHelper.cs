/*
 * Prepares a formula project's materials for display. It reports whether any formula lacks read
 * permission, marks which materials have formulas for a chosen site, and copies each material's
 * price details for a site onto the material together with a read-only flag. A site id of -1 means
 * no site is selected, both for the filter and for the price read-only rule.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Business.Helpers;

public static class FormulaProjectHelper
{
    /// <summary>
    /// True as soon as one formula in the project cannot be read; a project with no formulas gives
    /// false.
    /// </summary>
    public static bool HasBlockingFormula(FormulaProject formulaProject)
    {
        return formulaProject.Formulas.Any(x => !x.Formula.HasReadPermission);
    }

    public static void ApplyHasFormulasForSiteFilter(FormulaProject formulaProject, int siteId)
    {
        // -1 means no site filter, so every material is marked as matching.
        if (siteId != -1)
        {
            // Reset everything first so materials that matched an earlier filter do not keep a
            // stale true.
            formulaProject.Materials.ForEach(x => x.HasFormulasForSiteFilter = false);
            // Collects the ids of the project's formula entries whose formula belongs to the site;
            // a material matches when its own Formulas list contains any of these ids.
            var formulaIdsMatched = formulaProject.Formulas.Where(x => x.Formula.SiteId == siteId).Select(x => x.Id).ToList();

            foreach (var material in formulaProject.Materials)
            {
                foreach (int formulaId in formulaIdsMatched.Where(formulaId => material.Formulas.Contains(formulaId)))
                {
                    material.HasFormulasForSiteFilter = true;
                    // One match is enough, so the scan of the remaining ids stops here.
                    break;
                }
            }
        }
        else
        {
            formulaProject.Materials.ForEach(x => x.HasFormulasForSiteFilter = true);
        }
    }

    public static void ApplyMaterialPrices(FormulaProject formulaProject, int siteId, bool arePricesEditable)
    {
        foreach (var material in formulaProject.Materials)
        {
            // When no price exists for the site, the visual price fields become null and both
            // flags become false.
            var price = material.Prices.GetValueForKey(siteId);
            material.IsPriceReadOnly = IsPriceReadOnly(formulaProject, material, siteId, arePricesEditable);
            material.VisualPrice = price?.VisualPrice;
            material.VisualPriceOnDM = price?.VisualPriceOnDM;
            material.VisualPriceOnPercentDM = price?.VisualPriceOnPercentDM;
            material.IsPriceOverlay = price?.IsPriceOverlay ?? false;
            material.IsPriceDefault = price?.IsPriceDefault ?? false;
            material.IngredientPriceSiteId = price?.IngredientPriceSiteId;
            material.IngredientPriceCustomerId = price?.IngredientPriceCustomerId;
        }
    }

    private static bool IsPriceReadOnly(FormulaProject formulaProject, Bestmix.Domain.Blobs.FormulaProjectMaterial material, int siteId, bool arePricesEditable)
    {
        // A price is editable only with a pricelist, an ingredient material, editing allowed, a
        // real site (not -1) and no concentrates; any one of these failing makes it read-only.
        return !formulaProject.IngredientPricelistId.HasValue || !material.IsIngredient || !arePricesEditable || siteId == -1 || formulaProject.HasConcentrates;
    }
}
