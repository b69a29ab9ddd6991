/*
 * Computes how much of each material the recipes of a multiblend consume and writes those amounts
 * into the entity's material, market, consolidated and external constraint lists.
 * InitializeMaterialConsumptions zeroes the consumption fields. CalculateMaterialConsumptions
 * handles one dimension at a time. It first initializes formulas that are still dirty for the
 * amounts-calculated phase. It then adds each main formula's direct composition into material or
 * market constraints, and walks the formula's material tree to add ingredient amounts into
 * consolidated constraints. CalculateExternalConsumption reads those consolidated values, so it
 * must run after them; it prunes outdated external constraints and derives Sum-type external
 * consumptions, rolled up to the global site and global dimension.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Nodes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Helpers.Multiblend;

public class RecipeMultiblendCalculateMaterialConsumptionsHelper
{
    /// <summary>
    /// A site id of -1 marks the entry that aggregates a material across all sites; a dimension id
    /// of -1 does the same across all dimensions.
    /// </summary>
    private const int _globalSiteId = -1;
    private const int _globalDimensionId = -1;

    /// <summary>
    /// Only used to build the FormulaDataHelper that initializes formulas whose amounts are not yet
    /// calculated.
    /// </summary>
    private IBestmixSharedBusinessServices _businessServices;

    public RecipeMultiblendCalculateMaterialConsumptionsHelper(IBestmixSharedBusinessServices businessServices)
    {
        _businessServices = businessServices;
    }

    /// <summary>
    /// Resets both visual and scaled consumption to zero on every entry of the four constraint
    /// lists. Stock constraints are cleared here but are not written by the calculations below.
    /// </summary>
    public void InitializeMaterialConsumptions(RecipeMultiblend entity)
    {
        entity.MaterialConstraints.ForEach(x =>
        {
            x.VisualConsumption = 0;
            x.Consumption = 0;
        });
        entity.MaterialMarketConstraints.ForEach(x =>
        {
            x.VisualConsumption = 0;
            x.Consumption = 0;
        });
        entity.MaterialStockConstraints.ForEach(x =>
        {
            x.VisualConsumption = 0;
            x.Consumption = 0;
        });
        entity.ConsolidatedMaterialConstraints.ForEach(x =>
        {
            x.VisualConsumption = 0;
            x.Consumption = 0;
        });
    }

    /// <summary>
    /// Processes a single dimension. The forecast, factor and site arguments are passed down
    /// unchanged to each per-formula update.
    /// </summary>
    public async Task CalculateMaterialConsumptions(RecipeMultiblend entity,
        RecipeMultiblendSharedState sharedState, int currentDimensionId,
        RecipeMultiblendDimensionData dimensionData, List<FormulaData> mainFormulas,
        int globalSiteId, bool applyStock, double? factorVisualAmountAbsoluteMain, double? factorConsumption)
    {
        // Formulas whose amounts are not yet calculated are initialized in one batch before any
        // consumption is read from their compositions or trees.
        var initializeNecesaryFormulas = mainFormulas.Where(formula =>
            formula.InitializationPhase.IsDirty(FormulaInitializationPhase.AMountsCalculated)).ToList();

        if (initializeNecesaryFormulas.Any())
        {
            var formulaDataHelper = new FormulaDataHelper(_businessServices, null);

            await formulaDataHelper.InitializeRecipeModelsConsumption(
                entity,
                currentDimensionId,
                initializeNecesaryFormulas,
                dimensionData.ForecastList,
                dimensionData.Formulas,
                sharedState.GlobalFormulaRelatedData,
                dimensionData.DimensionFormulaRelatedData,
                sharedState.ExternalConstraintsById,
                sharedState.INutrientsById);
        }

        var helper = new RecipeMultiblendDimensionHelper(entity);

        // Every constraint written or pruned in this call is keyed by the mapped dimension, not by
        // currentDimensionId itself.
        var mappedDimensionId = helper.GetMappedDimensionId(currentDimensionId);

        // Collects every (material, site) pair touched by any main formula in this dimension; the
        // pruning step at the end depends on it.
        var usedConsolidatedMaterials = new HashSet<(NorrorelTypedId, int)>();

        foreach (var formula in mainFormulas)
        {
            var isPercentual = formula.IsPercentual;
            // When there is no forecast list or no entry for the recipe, forecast stays null and a
            // null forecast value is passed to the consumption calculation.
            var forecast = dimensionData.ForecastList?.ForecastValues.Find(BestmixDomainType.Recipe.Name, formula.RecipeId);

            UpdateMaterialConsumptions(entity, mappedDimensionId, globalSiteId, applyStock,
                entity.IsMultiDimension, factorVisualAmountAbsoluteMain, factorConsumption,
                formula, isPercentual, forecast);

            UpdateConsolidatedMaterialConsumptions(entity, mappedDimensionId,
                dimensionData.DimensionFormulaRelatedData, globalSiteId, factorVisualAmountAbsoluteMain,
                factorConsumption, formula, isPercentual, forecast, usedConsolidatedMaterials,
                dimensionData.Formulas);
        }

        // Only consolidated entries of this mapped dimension that no formula touched are removed,
        // so entries of other dimensions survive this call.
        entity.ConsolidatedMaterialConstraints.RemoveAll(x =>
            x.DimensionId == mappedDimensionId && !usedConsolidatedMaterials.Contains((x.MaterialTypedId, x.SiteId)));
    }

    /// <summary>
    /// Uses the formula's flat composition, passing an evaporation factor of 1 for each component.
    /// Each amount is booked at the formula's site and also at the globalSiteId argument. For
    /// example, a formula at site 3 with global id -1 updates both (material, 3) and (material,
    /// -1); a formula already at -1 updates only once.
    /// </summary>
    private static void UpdateMaterialConsumptions(RecipeMultiblend entity, int? mappedDimensionId,
        int globalSiteId, bool applyStock, bool isMultiDimension, double? factorVisualAmountAbsoluteMain,
        double? factorConsumption, FormulaData formula, bool isPercentual, ForecastValue? forecast)
    {
        foreach (var compositionValue in formula.Composition)
        {
            var visualMaterialConsumption = RecipeMultiblendDataHelper.CalculateVisualMaterialConsumption(
                compositionValue, factorVisualAmountAbsoluteMain, isPercentual,
                forecast?.VisualValue, formula.EvaporationFactor, 1);

            UpdateMaterialConsumption(entity, visualMaterialConsumption, compositionValue.MaterialTypedId,
                mappedDimensionId, formula.SiteId, factorConsumption,
                applyStock, isMultiDimension);

            if (formula.SiteId != globalSiteId)
            {
                UpdateMaterialConsumption(entity, visualMaterialConsumption, compositionValue.MaterialTypedId,
                    mappedDimensionId, globalSiteId, factorConsumption,
                    applyStock, isMultiDimension);
            }
        }
    }

    /// <summary>
    /// Routes the amount by mode. Stock-aware or multi-dimension runs write to MaterialConstraints;
    /// all other runs write to MaterialMarketConstraints.
    /// </summary>
    private static void UpdateMaterialConsumption(RecipeMultiblend entity, double? visualMaterialConsumption,
        NorrorelTypedId materialTypedId, int? mappedDimensionId,
        int siteId, double? factorConsumption, bool applyStock, bool isMultiDimension)
    {
        if (applyStock || isMultiDimension)
        {
            RecipeMultiblendMaterialsHelper.UpdateMaterialConsumption(entity.MaterialConstraints,
                mappedDimensionId, siteId, materialTypedId, visualMaterialConsumption, factorConsumption);
        }
        else
        {
            RecipeMultiblendMaterialsHelper.UpdateMarketMaterialConsumption(entity.MaterialMarketConstraints,
                mappedDimensionId, siteId, materialTypedId, visualMaterialConsumption, factorConsumption);
        }
    }

    /// <summary>
    /// Walks the main formula's material tree and books ingredient amounts under the site of the
    /// formula that directly contains each node. A node at parent 0 belongs to the main formula
    /// itself.
    /// </summary>
    private static void UpdateConsolidatedMaterialConsumptions(RecipeMultiblend entity, int? mappedDimensionId,
        RecipeMultiblendDimensionFormulaRelatedData formulaRelatedData,
        int globalSiteId, double? factorVisualAmountAbsoluteMain, double? factorConsumption,
        FormulaData mainFormula, bool isPercentual, ForecastValue? forecast,
        HashSet<(NorrorelTypedId, int)> usedConsolidatedMaterials,
        IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId)
    {
        // The tree and the per-node visual amounts are both looked up by the main formula's typed
        // id, so they describe the same nodes.
        var materialTree = formulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(mainFormula.Model.TypedId);

        var visualAmountsMainByNodeId = formulaRelatedData.VisualAmountsMainByMainFormulaTypedId.GetValueForKey(mainFormula.Model.TypedId);

        // -1 never equals a real parent id, so the first node always resolves its parent formula.
        var previousParentNodeId = -1;
        var siteId = mainFormula.SiteId;

        foreach (var node in materialTree.TreeNodesWithoutRoot)
        {
            //optimizacion evito llamar a la función siendo que losn odos son enviados ordenados por id de padre
            if (node.ParentNodeId != previousParentNodeId)
            {
                // The parent formula is re-resolved only when the parent id changes. This relies
                // on the tree nodes arriving grouped by parent, as the comment above states.
                var parentFormula = node.ParentNodeId == 0 ? mainFormula : FormulaDataMaterialTreeHelper.GetFormulaForNodeId(node.ParentNodeId, materialTree, formulasByTypedId);

                siteId = parentFormula.SiteId;

                previousParentNodeId = node.ParentNodeId;
            }

            var materialTypedId = materialTree.GetTypedIdForNodeId(node.NodeId, false);

            // Only ingredient nodes produce consolidated consumption; other node types just update
            // the parent-tracking state.
            if (materialTypedId.IsIngredient())
            {
                var visualAmountsMainNodeData = GetVisualAmountsMainNodeData(node.NodeId, visualAmountsMainByNodeId);

                var visualMaterialConsumption = RecipeMultiblendDataHelper.CalculateVisualMaterialConsumption(
                    visualAmountsMainNodeData, factorVisualAmountAbsoluteMain, isPercentual,
                    forecast?.VisualValue, mainFormula.EvaporationFactor, visualAmountsMainNodeData.EvaporationFactor);

                // A null consumption writes nothing, but the pair is still marked as used below,
                // so an existing entry is kept rather than pruned.
                if (visualMaterialConsumption.HasValue)
                {
                    RecipeMultiblendMaterialsHelper.UpdateConsolidatedMaterialConsumption(entity.ConsolidatedMaterialConstraints,
                        mappedDimensionId, siteId, materialTypedId, visualMaterialConsumption.Value, factorConsumption);

                    if (entity.IsMultiSite)
                    {
                        RecipeMultiblendMaterialsHelper.UpdateConsolidatedMaterialConsumption(entity.ConsolidatedMaterialConstraints,
                            mappedDimensionId, _globalSiteId, materialTypedId, visualMaterialConsumption.Value, factorConsumption);
                    }
                }

                // With IsMultiSite the pair for site -1 is also marked used, matching the
                // global-site update made above.
                usedConsolidatedMaterials.Add((materialTypedId, siteId));

                if (entity.IsMultiSite)
                {
                    usedConsolidatedMaterials.Add((materialTypedId, _globalSiteId));
                }
            };
        }
    }

    /// <summary>
    /// Throws KeyNotFoundException naming the node id when the visual-amounts map lacks an entry
    /// for a node in the tree, rather than computing with missing data.
    /// </summary>
    private static VisualAmountsMainNodeData GetVisualAmountsMainNodeData(int treeNodeId,
        Dictionary<int, VisualAmountsMainNodeData> visualAmountsMainByNodeId)
    {
        if (!visualAmountsMainByNodeId.TryGetValue(treeNodeId, out var visualAmounts))
        {
            throw new KeyNotFoundException($"{nameof(NorrorelTreeNode.NodeId)} {treeNodeId}");
        }

        return visualAmounts;
    }

    /// <summary>
    /// Drops external entries in three cases: their id is no longer loaded, the recipe is
    /// single-site and the entry is for another site, or the recipe is single-dimension and the
    /// entry is a global-dimension aggregate. It then recomputes Sum consumptions.
    /// </summary>
    public static void CalculateExternalConsumption(RecipeMultiblend recipeMultiblend,
        IDictionary<int, Domain.DomainObjects.ExternalConstraint> externalConstraintsById)
    {
        bool isMultiSite = recipeMultiblend.IsMultiSite;
        bool isMultiDimension = recipeMultiblend.IsMultiDimension;
        int? siteId = recipeMultiblend.SiteId;

        // Remove any external constraint consumption not contained in the loaded list of constraints or that changed dimension or site
        recipeMultiblend.ExternalMaterialConstraints.RemoveAll(x =>
            !externalConstraintsById.ContainsKey(x.Id) ||
            (!isMultiSite && x.SiteId != siteId) ||
            (!isMultiDimension && x.DimensionId == _globalDimensionId));

        // Runs after the pruning, so the roll-ups below never add in entries that were just
        // discarded.
        CalculateExternalSumConsumption(recipeMultiblend, externalConstraintsById);
    }

    /// <summary>
    /// Builds Sum-type external consumptions in three levels. First it computes per site and per
    /// dimension, then rolls up to the global site within each dimension, then rolls up to the
    /// global dimension. Each level reads the entries written by the level before.
    /// </summary>
    private static void CalculateExternalSumConsumption(RecipeMultiblend recipeMultiblend,
        IDictionary<int, Domain.DomainObjects.ExternalConstraint> externalConstraintsById)
    {
        // Groups the given entries by external id and sums their consumption into one entry at the
        // target site and dimension. It overwrites an existing entry with the same domain key or
        // adds a new one. For example, id 7 with 3 at site 1 and 4 at site 2 becomes 7 at the
        // target. The query is fully materialized before the ForEach, so adding to the list does
        // not disturb enumeration.
        void SaveExternalMaterialConstraints(int siteId, int? dimensionId, IEnumerable<FormulaProjectExternalMaterialConstraint> externalMaterialConstraints) =>
            externalMaterialConstraints.ToList().GroupBy(x => x.Id).Select(x => new FormulaProjectExternalMaterialConstraint(
                    x.Key, siteId, dimensionId)
                {
                    Use = true,
                    Consumption = x.Sum(y => y.Consumption)
                })
                .ToList().ForEach(x =>
                {
                    // Only Consumption is overwritten on an existing entry; its Use flag is left
                    // as it is.
                    var existingConstraint = recipeMultiblend.ExternalMaterialConstraints.GetByDomainKey(x.DomainKey);

                    if (existingConstraint != null)
                    {
                        existingConstraint.Consumption = x.Consumption;
                    }
                    else
                    {
                        recipeMultiblend.ExternalMaterialConstraints.Add(x);
                    }
                });

        // Multi-dimension recipes handle every selected dimension; otherwise a single pass uses
        // dimension 0 and relies on the mapping to resolve it.
        List<int> dimensionIds = [];

        if (recipeMultiblend.IsMultiDimension)
        {
            foreach (var dimensionId in recipeMultiblend.DimensionSelections.Select(x => x.EntityId))
            {
                dimensionIds.Add(dimensionId);
            }
        }
        else
        {
            dimensionIds.Add(0);
        }

        var helper = new RecipeMultiblendDimensionHelper(recipeMultiblend);

        foreach (var dimensionId in dimensionIds)
        {
            var mappedDimensionId = helper.GetMappedDimensionId(dimensionId);

            // Sites come from the consolidated constraints of this dimension, excluding the global
            // site, so only sites with booked consumption get Sum entries.
            foreach (var siteId in recipeMultiblend.ConsolidatedMaterialConstraints
                         .Where(x => x.SiteId != _globalSiteId && x.DimensionId == mappedDimensionId)
                         .Select(x => x.SiteId)
                         .Distinct())
            {
                // Every Sum-type external constraint is recomputed for the site, and any
                // consumption it had before is replaced.
                externalConstraintsById.Values
                    .Where(x => x.DomainSubTypeName == BestmixExternalMaterialConstraintType.Sum.Name)
                    .ForEach(x =>
                    {
                        var material = new FormulaProjectExternalMaterialConstraint(x.Id, siteId, mappedDimensionId)
                        {
                            Use = true
                        };

                        var existingConstraint = recipeMultiblend.ExternalMaterialConstraints.GetByDomainKey(material.DomainKey);

                        if (existingConstraint == null)
                        {
                            recipeMultiblend.ExternalMaterialConstraints.Add(existingConstraint = material);
                        }

                        // The consumption is the factor-weighted sum of the consolidated
                        // consumption of each numerator material at this site and dimension.
                        existingConstraint.Consumption = x.Constraints.NumeratorConstraints
                            .Sum(y =>
                            {
                                var factor = y.Factor;

                                var consumption =
                                    recipeMultiblend.ConsolidatedMaterialConstraints.GetByDomainKey(
                                        new FormulaProjectConsolidatedMaterialConstraint(y.MaterialTypedId.DomainTypeName,
                                                y.MaterialTypedId.Id, siteId, mappedDimensionId)
                                            .DomainKey)?.Consumption;

                                // Multiplication binds before ??, so a missing consolidated entry
                                // makes the product null and contributes 0. For example, factor 2
                                // with consumption 5 adds 10, while a material with no entry adds
                                // 0.
                                return factor * consumption ?? 0;
                            });
                    });
            }

            // Adds the per-site entries of this dimension into the global-site entry, which the
            // global-dimension roll-up below reads.
            if (recipeMultiblend.IsMultiSite)
            {
                SaveExternalMaterialConstraints(_globalSiteId, mappedDimensionId,
                    recipeMultiblend.ExternalMaterialConstraints
                        .Where(x => (x.DimensionId == mappedDimensionId) && x.SiteId != _globalSiteId));
            }
        }

        // For each real site, entries across non-global dimensions are summed into that site's
        // global-dimension entry. The last call sums the global-site entries of each dimension
        // into the single global-site, global-dimension entry.
        if (recipeMultiblend.IsMultiDimension)
        {
            //se genera una materia prima por cada sitio. combinando dimensión global y todos los sitios existentes
            foreach (var siteId in recipeMultiblend.ConsolidatedMaterialConstraints
                         .Where(x => x.SiteId != _globalSiteId)
                         .Select(x => x.SiteId)
                         .Distinct())
            {
                SaveExternalMaterialConstraints(siteId, _globalDimensionId,
                    recipeMultiblend.ExternalMaterialConstraints
                        .Where(x => x.SiteId == siteId && (x.DimensionId != _globalDimensionId)));
            }

            //finalmente  se genera la máteria prima para la combinación de dimensión global y sitio global 
            SaveExternalMaterialConstraints(_globalSiteId, _globalDimensionId,
                    recipeMultiblend.ExternalMaterialConstraints
                        .Where(x => x.SiteId == _globalSiteId && (x.DimensionId != _globalDimensionId)));
        }
    }
}
