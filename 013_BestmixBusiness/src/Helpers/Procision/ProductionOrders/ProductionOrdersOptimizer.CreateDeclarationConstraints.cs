/*
 * Builds constraint sets that tie a production order's optimization to its ingredient-list
 * labeling settings. The declaration lookup dictionaries go to
 * DeclarationOptimizationHelper.UpdateDeclarationData, which is awaited first. The same
 * dictionaries are then read while building rows for each settings entry flagged for optimization.
 * DeclarationRowsBuilder hydrates ingredient detail rows and turns them into constraints. Each
 * result is paired with its layout component's QUID rule and the entry's extra constraints.
 */
using System.Data;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Bestmix.Business.Helpers.DataViewCreators;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.Helpers.Processions.DataViewCreators;
using Bestmix.Business.Helpers.Procision.Lots;
using Bestmix.Business.Helpers.Procision.ProductionRules;
using Bestmix.Business.Solver;
using Bestmix.Domain.Blobs.Logs.ProductionOrders;
using Bestmix.Domain.Blobs.Specifications;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainObjects.Processions;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers.Optimizer;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain;
using Bestmix.Optimization.Solvers;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Enums.Procision;
using Bestmix.Domain.Helpers.Procision;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Solver;
using System.Collections.Concurrent;
using System.Data.Common;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Strings;
using Norrorel.Framework.Helpers.DevExpress;
using Bestmix.Domain.Blobs.Labels;
using DevExpress.Data;

namespace Bestmix.Business.Helpers.Procision.ProductionOrders;

public partial class ProductionOrdersOptimizer
{
    /// <summary>
    /// Returns one DeclarationConstraintSet for each settings entry whose UseForOptimization is
    /// true. If the order has no settings, or none are flagged, the list is empty. Every lookup
    /// uses the dictionary indexer, so an id that is not in its dictionary throws
    /// KeyNotFoundException rather than skipping the entry.
    /// </summary>
    public async Task<List<DeclarationConstraintSet>> CreateDeclarationConstraints(ProductionOrder productionOrder, 
        Dictionary<int, Dictionary<int, DeclarationIngredient>> declarationIngredientsByIdByDeclarationSetId,
        Dictionary<int, Dictionary<int, DeclarationCategory>> declarationCategoriesByIdByDeclarationSetId,
        Dictionary<int, DeclarationSet> declarationSetsById, 
        Dictionary<int, LayoutComponent> layoutComponentsById,
        FormulaCache formulaCache)
    {
        var result = new List<DeclarationConstraintSet>();

        var listIngredientsSettingValues = productionOrder.ListIngredientsSettingValuesForOptimization();

        // A null or empty settings list returns the empty result without calling the helper at
        // all.
        if (listIngredientsSettingValues != null && listIngredientsSettingValues.Any())
        {
            await new DeclarationOptimizationHelper(_businessServices).
                UpdateDeclarationData(listIngredientsSettingValues,
                    declarationIngredientsByIdByDeclarationSetId,
                    declarationCategoriesByIdByDeclarationSetId,
                    declarationSetsById, 
                    layoutComponentsById);


            // SelectMany pairs each settings value with every entry of its Collection. For
            // example, a value with three entries, two of them flagged, yields two iterations.
            // Both share that value's DeclarationSetId and AlternativeSetId but use their own
            // layout component and settings.
            foreach (var (listIngredientsSettingValue, labelingComponentSettingsIngredientDetailsValue) in
                     listIngredientsSettingValues
                         .SelectMany(x => x.Collection, (ListIngredientsSettingValue, LabelingComponentSettingsIngredientDetailsValue) => (ListIngredientsSettingValue, LabelingComponentSettingsIngredientDetailsValue))
                         .Where(x => x.LabelingComponentSettingsIngredientDetailsValue.Settings.UseForOptimization))
            {
                var declarationSet = declarationSetsById[listIngredientsSettingValue.DeclarationSetId];
                var layoutComponent = layoutComponentsById[labelingComponentSettingsIngredientDetailsValue.LayoutComponentId];

                // A new list is made for each entry. It is filled through HydrateDeclarationRows
                // and then read by CreateDeclarationConstraints, so rows from different entries
                // never mix.
                var labelingListOfIngredientDetailRows = new List<LabelingListOfIngredientDetailRow>();
                
                DeclarationRowsBuilder.HydrateDeclarationRows(
                    productionOrder,
                    labelingListOfIngredientDetailRows,
                    declarationSet,
                    listIngredientsSettingValue.AlternativeSetId,
                    false,
                    labelingComponentSettingsIngredientDetailsValue.Settings.LabelingDeclareAsName,
                    labelingComponentSettingsIngredientDetailsValue.Settings.SplitCategory,
                    layoutComponent.LayoutSettingsComposition.QuidRule,
                    declarationIngredientsByIdByDeclarationSetId[listIngredientsSettingValue.DeclarationSetId],
                    declarationCategoriesByIdByDeclarationSetId[listIngredientsSettingValue.DeclarationSetId],
                    formulaCache.IngredientsById,
                    true);

                // The constraints come from this entry's settings together with the rows just
                // hydrated for it.
                var declarationConstraints = DeclarationRowsBuilder.CreateDeclarationConstraints(labelingComponentSettingsIngredientDetailsValue, labelingListOfIngredientDetailRows);

                // The QUID rule comes from the layout component, not from the entry, so entries
                // sharing a layout component share the rule.
                result.Add(new DeclarationConstraintSet(layoutComponent.LayoutSettingsComposition.QuidRule, declarationConstraints, labelingComponentSettingsIngredientDetailsValue.Details.ExtraConstraints));

            }
        }

        // Sets are added in flattened iteration order: settings values in list order, then their
        // Collection entries in order.
        return result;
    }
}
