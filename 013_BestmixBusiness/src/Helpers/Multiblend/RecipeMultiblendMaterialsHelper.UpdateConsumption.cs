/*
 * Keeps the per-material, per-site consumption figures on a multiblend project's constraint
 * collections in step. For a multi-dimension entity, EnsureGlobalConstraintsForGlobalDimension
 * sums each material's visual consumption per site over the non-global dimensions and pushes those
 * totals into the global dimension's rows. It does this through the Update…Consumption helpers,
 * which find or create the target row and add to it; global rows left without a source are then
 * dropped. The GetOrCreate methods look up a constraint on the shared _entity and build a fresh
 * one when none exists, without adding it to the entity. CalculateConsumptionForNode and
 * UpdateConsumption are arithmetic helpers for node consumption and per-site running totals.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Multiblend.Nodes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain;
using Norrorel.Framework;


namespace Bestmix.Business.Helpers.Multiblend;

public partial class RecipeMultiblendMaterialsHelper
{
    public void EnsureGlobalConstraintsForGlobalDimension(int globalDimensionId, double? factorConsumption)
    {
        // Only a multi-dimension entity has a separate global dimension to roll up into; otherwise
        // both collections are left untouched.
        if (_entity.IsMultiDimension == true)
        {
            // Records each (material, site) pair that received a rolled-up value, so the cleanup
            // below keeps only global rows for those pairs.
            var usedMaterials = new HashSet<(NorrorelTypedId, int)>();

            // ToList snapshots the non-global rows before UpdateMaterialConsumption adds new
            // global rows to the same collection. Example: material M at site 1 with
            // VisualConsumption 40 in one dimension and 60 in another (a null would count as 0)
            // adds 100 to the global row; with factorConsumption 0.5 its Consumption grows by 200.
            _entity.MaterialConstraints.Where(x => x.DimensionId != globalDimensionId).ToList()
                .GroupBy(x => x.MaterialTypedId).ForEach(x =>
                {
                    var materialTypedId = x.Key;
                    x.GroupBy(y => y.SiteId).ForEach(y =>
                        {
                            var siteId = y.Key;
                            var visualConsumption = y.Sum(z => z.VisualConsumption ?? 0);
                            UpdateMaterialConsumption(
                                _entity.MaterialConstraints, globalDimensionId, siteId,
                                materialTypedId, visualConsumption,
                                factorConsumption);
                            usedMaterials.Add((materialTypedId, siteId));
                        }
                    );
                });

            // Drops global-dimension rows whose pair no longer appears in any other dimension. The
            // update above adds onto whatever a surviving global row already holds rather than
            // replacing it.
            _entity.MaterialConstraints.RemoveAll(x => x.DimensionId == globalDimensionId
                                                       && !usedMaterials.Contains((x.MaterialTypedId, x.SiteId)));

            // A fresh set, because the consolidated pass must decide its removals from its own
            // source rows only.
            usedMaterials = new HashSet<(NorrorelTypedId, int)>();
            _entity.ConsolidatedMaterialConstraints.Where(x => x.DimensionId != globalDimensionId).ToList()
                .GroupBy(x => x.MaterialTypedId).ForEach(x =>
                {
                    var materialTypedId = x.Key;
                    x.GroupBy(y => y.SiteId).ForEach(y =>
                    {
                        var siteId = y.Key;
                        var visualConsumption = y.Sum(z => z.VisualConsumption ?? 0);
                        UpdateConsolidatedMaterialConsumption(_entity.ConsolidatedMaterialConstraints,
                            globalDimensionId, siteId, materialTypedId, visualConsumption, factorConsumption);
                        usedMaterials.Add((materialTypedId, siteId));
                    });
                });
            _entity.ConsolidatedMaterialConstraints.RemoveAll(x => x.DimensionId == globalDimensionId
                                                                   && !usedMaterials.Contains((x.MaterialTypedId, x.SiteId)));
        }
    }

    /// <summary>
    /// Finds the row for the material, site and dimension, or creates one with Use on and both
    /// amounts at 0 and adds it to the collection, then adds the amounts through
    /// AddConsumptionAmount.
    /// </summary>
    public static void UpdateMaterialConsumption(FormulaProjectMaterialConstraintCollection materialConstraints, int? mappedDimensionId,
        int siteId, NorrorelTypedId materialTypedId, double? visualMaterialConsumption, double? factorConsumption)
    {
        var globalMaterialConstraint = materialConstraints.Find(materialTypedId, siteId, mappedDimensionId);
        if (globalMaterialConstraint == null)
        {
            globalMaterialConstraint = new FormulaProjectMaterialConstraint(materialTypedId.DomainTypeName,
                materialTypedId.Id, siteId, mappedDimensionId);
            globalMaterialConstraint.Use = true;
            // Seeding 0 matters: AddConsumptionAmount uses lifted nullable addition, so a row
            // starting at null would stay null.
            globalMaterialConstraint.Consumption = 0;
            globalMaterialConstraint.VisualConsumption = 0;
            materialConstraints.Add(globalMaterialConstraint);
        }

        AddConsumptionAmount(globalMaterialConstraint, visualMaterialConsumption, factorConsumption);
    }


    /// <summary>
    /// Same find-or-create-then-add flow as UpdateMaterialConsumption, applied to the market
    /// constraint collection.
    /// </summary>
    public static void UpdateMarketMaterialConsumption(FormulaProjectMaterialMarketConstraintCollection materialMarketConstraints, int? mappedDimensionId,
        int siteId, NorrorelTypedId materialTypedId, double? visualMaterialConsumption, double? factorConsumption)
    {
        var globalMaterialMarketConstraint = materialMarketConstraints.Find(materialTypedId, siteId, mappedDimensionId);
        if (globalMaterialMarketConstraint == null)
        {
            globalMaterialMarketConstraint = new FormulaProjectMaterialMarketConstraint(materialTypedId.DomainTypeName,
                materialTypedId.Id, siteId, mappedDimensionId);
            globalMaterialMarketConstraint.Use = true;
            globalMaterialMarketConstraint.Consumption = 0;
            globalMaterialMarketConstraint.VisualConsumption = 0;
            materialMarketConstraints.Add(globalMaterialMarketConstraint);
        }

        AddConsumptionAmount(globalMaterialMarketConstraint, visualMaterialConsumption, factorConsumption);
    }

    /// <summary>
    /// Adds the visual amount as given, and the visual amount divided by factorConsumption to
    /// Consumption. All arithmetic is lifted over double?, so a null current value, visual amount
    /// or factor makes the result null; a factor of 0 gives infinity, or NaN when the visual amount
    /// is also 0. Example: visual 30 with factor 1.5 adds 30 and 20.
    /// </summary>
    private static void AddConsumptionAmount(IHasConsumption globalMaterialConstraint, double? visualMaterialConsumption, double? factorConsumption)
    {
        globalMaterialConstraint.VisualConsumption = globalMaterialConstraint.VisualConsumption
                                                     + visualMaterialConsumption;
        globalMaterialConstraint.Consumption = globalMaterialConstraint.Consumption
                                                + (visualMaterialConsumption / factorConsumption);
    }


    /// <summary>
    /// Unlike the material variant, a new consolidated row gets no Use flag or zero seeding; the ??
    /// 0 below treats a null current value as 0 instead. Since visualMaterialConsumption is
    /// non-nullable, only a null factorConsumption can make Consumption null.
    /// </summary>
    public static void UpdateConsolidatedMaterialConsumption(FormulaProjectConsolidatedMaterialConstraintCollection consolidatedMaterialConstraints,
        int? mappedDimensionId,
        int siteId, NorrorelTypedId materialTypedId, double visualMaterialConsumption, double? factorConsumption)
    {
        var globalMaterialConstraint = consolidatedMaterialConstraints.Find(materialTypedId, siteId, mappedDimensionId);
        if (globalMaterialConstraint == null)
        {
            // The assignment inside Add both stores the new row in the collection and keeps it in
            // the local for the update below.
            consolidatedMaterialConstraints.Add(globalMaterialConstraint = new FormulaProjectConsolidatedMaterialConstraint(materialTypedId.DomainTypeName,
                materialTypedId.Id, siteId, mappedDimensionId));
        }

        globalMaterialConstraint.VisualConsumption = (globalMaterialConstraint.VisualConsumption ?? 0) + visualMaterialConsumption;
        globalMaterialConstraint.Consumption = (globalMaterialConstraint.Consumption ?? 0)
                                               + visualMaterialConsumption / factorConsumption;
    }

    /// <summary>
    /// Computes a node's consumption as base amount × factorVisualAmountAbsoluteMain × the
    /// forecast's VisualValue; a null forecast or factor gives null.
    /// </summary>
    public static double? CalculateConsumptionForNode(ForecastValue forecast, VisualAmountsMainNodeData visualAmountsMain, bool isPercentual, double evaporationFactorMain, double evaporationFactor, double? factorVisualAmountAbsoluteMain)
    {
        var visualAmountAbsoluteMain = visualAmountsMain.VisualAmountAbsoluteMain;
        var visualAmountPercentageMain = visualAmountsMain.VisualAmountPercentageMain;

        // When isPercentual is false the base is the percentage amount, scaled by
        // evaporationFactorMain only if the EvaporationFactorHelper switch is on; when true it is
        // the absolute amount times evaporationFactor. Example: not percentual, percentage 0.25,
        // switch on, evaporationFactorMain 1.1 gives 0.275, then × factor 2 × forecast 1000 = 550.
        var visualAmountAbsoluteMainApplyEvaporation = !isPercentual
            ? visualAmountPercentageMain *
              (EvaporationFactorHelper.AbsoluteFormulasConsumptionApplyEvaporation ? evaporationFactorMain : 1)
            : visualAmountAbsoluteMain * evaporationFactor;
        return visualAmountAbsoluteMainApplyEvaporation * factorVisualAmountAbsoluteMain * forecast?.VisualValue;
    }


    /// <summary>
    /// Adds one product's consumption for a site to two per-site dictionaries and to two running
    /// totals passed by ref, one pair for the global dimension and one for the specific dimension.
    /// </summary>
    private static void UpdateConsumption(int siteId, double? productConsumption,
        Dictionary<int, double?> globalDimensionVisualConsumptionBySiteId, Dictionary<int, double?> visualConsumptionBySiteId,
        ref double? globalSiteGlobalDimensionConsumption, ref double? globalSiteSpecificDimensionConsumption)
    {
        // Starts a missing site at 0. Because double? is a value type, the += below changes only
        // this local copy, which is why the result is written back to the dictionary.
        var productSiteConsumption = globalDimensionVisualConsumptionBySiteId.GetOrAddValueForKey(siteId, () => 0.0D);

        productSiteConsumption += productConsumption;

        globalDimensionVisualConsumptionBySiteId[siteId] = productSiteConsumption;


        // The ?? 0 restarts a null running total at 0, but a null productConsumption makes the
        // total null again, just as it makes the dictionary entry null.
        globalSiteGlobalDimensionConsumption = (globalSiteGlobalDimensionConsumption ?? 0) + productConsumption;


        var productSiteSpecificDimensionConsumption = visualConsumptionBySiteId.GetOrAddValueForKey(siteId, () => 0.0D);

        productSiteSpecificDimensionConsumption += productConsumption;

        visualConsumptionBySiteId[siteId] = productSiteSpecificDimensionConsumption;

        globalSiteSpecificDimensionConsumption = (globalSiteSpecificDimensionConsumption ?? 0) + productConsumption;
    }

    /// <summary>
    /// Returns the existing material constraint for the site and dimension, or a new one that is
    /// not added to _entity.MaterialConstraints, so a caller that wants it kept must add it. A new
    /// row gets VisualConsumption 0 only when a solution is available; otherwise that value keeps
    /// its default.
    /// </summary>
    public FormulaProjectMaterialConstraint GetOrCreateMaterialConsumptionConstraintForSite(NorrorelTypedId materialTypedId, int siteId,
        int? mappedDimensionId, bool solutionAvailable,
        Dictionary<int, double?> visualProductConsumptionBySiteId,
        Dictionary<int, Dictionary<NorrorelTypedId, double?>> visualPreviousSolutionConsumptionByMaterialTypedIdBySiteId = null)
    {
        var globalMaterialConstraint = _entity.MaterialConstraints.Find(materialTypedId, siteId, mappedDimensionId);
        if (globalMaterialConstraint == null)
        {
            if (!solutionAvailable)
            {
                globalMaterialConstraint =
                    new FormulaProjectMaterialConstraint(materialTypedId.DomainTypeName, materialTypedId.Id, siteId, mappedDimensionId)
                    {
                        Use = true,
                        Consumption = 0,
                    };
            }
            else
            {
                globalMaterialConstraint =
                    new FormulaProjectMaterialConstraint(materialTypedId.DomainTypeName, materialTypedId.Id,
                        siteId, mappedDimensionId)
                    {
                        Use = true,
                        Consumption = 0,
                        VisualConsumption = 0,
                    };
            }
        }

        // Overwritten on found and new rows alike, and null when the dictionary is null. The
        // previous-solution value is looked up by site, then by material, and is null when the
        // outer dictionary or the site entry is null.
        globalMaterialConstraint.VisualProductConsumption = visualProductConsumptionBySiteId?.GetValueForKey(siteId);
        globalMaterialConstraint.VisualPreviousSolutionConsumption = visualPreviousSolutionConsumptionByMaterialTypedIdBySiteId
            ?.GetValueForKey(siteId)?.GetValueForKey(materialTypedId);

        return globalMaterialConstraint;
    }

    /// <summary>
    /// Returns the existing consolidated constraint or a new one that is not added to
    /// _entity.ConsolidatedMaterialConstraints. Unlike the other two GetOrCreate methods, it sets
    /// no visual product or previous-solution values.
    /// </summary>
    public FormulaProjectConsolidatedMaterialConstraint GetOrCreateMaterialConsolidatedConsumptionConstraintForSite(NorrorelTypedId materialTypedId, int siteId,
        int? mappedDimensionId, bool solutionAvailable,
        Dictionary<int, double?> visualProductConsumptionBySiteId)
    {
        var globalMaterialConstraint = _entity.ConsolidatedMaterialConstraints.Find(materialTypedId, siteId, mappedDimensionId);
        if (globalMaterialConstraint == null)
        {
            if (!solutionAvailable)
            {
                // Without a solution the fresh row is returned at once, with VisualConsumption
                // left at its default.
                return new FormulaProjectConsolidatedMaterialConstraint(materialTypedId.DomainTypeName, materialTypedId.Id, siteId, mappedDimensionId)
                {
                    Use = true,
                    Consumption = 0,
                };
            }
            else
            {
                globalMaterialConstraint =
                    new FormulaProjectConsolidatedMaterialConstraint(materialTypedId.DomainTypeName, materialTypedId.Id,
                        siteId, mappedDimensionId)
                    {
                        Use = true,
                        Consumption = 0,
                        VisualConsumption = 0,
                    };
            }
        }

        return globalMaterialConstraint;
    }

    /// <summary>
    /// Market counterpart of GetOrCreateMaterialConsumptionConstraintForSite. It does the same
    /// lookup, builds the same unsaved new row and overwrites the visual product and
    /// previous-solution values in the same way, against _entity.MaterialMarketConstraints.
    /// </summary>
    public FormulaProjectMaterialMarketConstraint GetOrCreateMaterialMarketConstraintForSite(NorrorelTypedId materialTypedId, int siteId,
        int? mappedDimensionId, bool solutionAvailable,
        Dictionary<int, double?> visualProductConsumptionBySiteId,
        Dictionary<int, Dictionary<NorrorelTypedId, double?>> visualPreviousSolutionConsumptionByMaterialTypedIdBySiteId = null)
    {
        var globalMaterialMarketConstraint = _entity.MaterialMarketConstraints.Find(materialTypedId, siteId, mappedDimensionId);
        if (globalMaterialMarketConstraint == null)
        {
            if (!solutionAvailable)
            {
                globalMaterialMarketConstraint =
                    new FormulaProjectMaterialMarketConstraint(materialTypedId.DomainTypeName, materialTypedId.Id, siteId, mappedDimensionId)
                    {
                        Use = true,
                        Consumption = 0,
                    };
            }
            else
            {
                globalMaterialMarketConstraint =
                    new FormulaProjectMaterialMarketConstraint(materialTypedId.DomainTypeName, materialTypedId.Id,
                        siteId, mappedDimensionId)
                    {
                        Use = true,
                        Consumption = 0,
                        VisualConsumption = 0,
                    };
            }
        }

        globalMaterialMarketConstraint.VisualProductConsumption = visualProductConsumptionBySiteId?.GetValueForKey(siteId);
        globalMaterialMarketConstraint.VisualPreviousSolutionConsumption = visualPreviousSolutionConsumptionByMaterialTypedIdBySiteId
            ?.GetValueForKey(siteId)?.GetValueForKey(materialTypedId);
        return globalMaterialMarketConstraint;
    }
}
