using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.QueryDefinitions.Product;
using Norrorel.Framework.Extensions;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts;

public partial class ProductsViewModel
{
    /// <summary>
    /// Builds the compendium rule rows of the products that generate a label, from the rules and
    /// product masters the product generation returned. Existing rows are kept unless
    /// forceEnumerate is set or products are given to query again. Consolidation runs first, so
    /// rules on consolidated values see the consolidated compositions.
    /// </summary>
    private async Task<bool> EnsureCompendiumRuleRows(List<CompendiumRule> compendiumRulesWithConditions,
        Dictionary<int, ProductMaster> productMasterById, bool canContinue = true, bool forceEnumerate = false,
        HashSet<int>? productsToReQuery = null)
    {
        if (!forceEnumerate && productsToReQuery == null && ProductCompendiumRuleRows.Any())
        {
            return canContinue;
        }

        ProductCompendiumRuleRows.Clear();

        // A product master gets a label if any main-level or sub-level action row asks to
        // generate one.
        var productMasterIdsWithLabels =
            SharedState.MainLevelActionRows.Where(r => r.ProductLabelActionName == BestmixProductLabelAction.GenerateLabel.Name)
                .Select(r => r.ProductMasterId)
                .Union(SharedState.SubLevelActionRows.Where(r => r.ProductLabelActionName == BestmixProductLabelAction.GenerateLabel.Name)
                    .Select(r => r.ProductMasterId)).ToHashSet();
        var applicableProducts = SharedState.Entity.Products.Where(x => productMasterIdsWithLabels.Contains(x.ProductMasterId)).ToList();

        // One rule that filters on a consolidated composition value marks every labelled product
        // for consolidation.
        var consolidatedCompositionsToUse = new HashSet<int>();
        compendiumRulesWithConditions ??= new List<CompendiumRule>();
        if (compendiumRulesWithConditions.Any(rule => ((ProductFilter)rule.ConditionsFilter).FilterGroup.Filters.Any(x => x.ConsolidatedCompositionValueFilter != null)))
        {
            consolidatedCompositionsToUse.AddRange(applicableProducts.Select(x => x.Id));
        }

        canContinue = await ConsolidateProducts(canContinue, consolidatedCompositionsToUse);

        var productMasters = applicableProducts.Select(x => x.ProductMasterId).Distinct()
            .Where(id => productMasterById != null && productMasterById.ContainsKey(id))
            .Select(id => productMasterById[id])
            .ToList();

        var compendiumBusinessHelper = new ProductCompendiumRulesHelper(new BestmixSharedBusinessServices(SharedBusinessServices));
        var compendiumRuleRows = await compendiumBusinessHelper.ValidateCompendiumRules(applicableProducts, productMasters,
            compendiumRulesWithConditions, false, productsToReQuery);
        ProductCompendiumRuleRows.AddRange(compendiumRuleRows);

        return canContinue;
    }
}
