/*
 * Restores a recipe multiblend's editable state from a chosen snapshot, using the client-side
 * shared state passed in as the pass-through object. Execute finds the snapshot by its time and
 * restores each affected dimension in turn. For each dimension it first replaces the per-formula
 * constraints and then rolls prices back and reapplies the snapshot's price changes. After the
 * loop it overwrites the entity-level multiblend constraints picked by the argument's usage flags.
 * Each collection is read from JSON stored in the snapshot, and an empty collection is used when
 * that JSON is null.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Snapshot;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Multiblend;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction("RecipeMultiblendRestoreSnapshot", false)]
    public class RecipeMultiblendRestoreSnapshot : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // The shared state exists only on the client, because the pass-through object is not
            // serialized, so the call is refused unless the context is a client context.
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendRestoreSnapshot requires RecipeMultiblendSharedState");
            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
            var snapshotArg = args.Json.FromJson<RecipeMultiblendRestoreSnapshotArg>();
            // The position of the matching snapshot context is reused to index both the
            // entity-wide snapshot list and each dimension's snapshot list, so those lists must
            // stay in the same order as SnapshotContexts.
            int snapshotIndex = sharedState.Snapshots.SnapshotContexts.FindIndex(x => x.SnapshotTime == snapshotArg.SnapshotTime);
            var dimensionHelper = new RecipeMultiblendDimensionHelper(Entity);
            // A single-dimension entity restores only the current dimension. Otherwise the helper
            // returns the current and following dimension ids in order, starting from
            // FirstDimensionId.
            List<int> dimensionIds = Entity.IsMultiDimension == false ? new List<int> { sharedState.CurrentDimensionId } : dimensionHelper.GetOrderedListOfCurrentAndFutureDimensionIds(sharedState.FirstDimensionId);
            var snapshot = sharedState.Snapshots.Snapshots[snapshotIndex];
            foreach (var dimensionId in dimensionIds)
            {
                var dimension = await sharedState.Dimensions.GetDimensionData(dimensionId);
                // Each dimension keeps its own snapshot list, looked up by dimension id and read
                // at the same index as the global snapshot.
                var snapshotsForDimension = sharedState.Snapshots.SnapshotsByDimensionId.GetValueForKey(dimensionId).Snapshots[snapshotIndex];
                await RestoreSnapshotForDimension(sharedState, snapshotsForDimension, dimension);
            }
            // Entity-level constraints are not stored per dimension, so they are restored once,
            // after all dimensions, from the global snapshot entry.
            RestoreMultiblendConstraintsFromSnapshot(snapshot, snapshotArg.ConsumptionUsage, snapshotArg.StockUsage, snapshotArg.ContractStockUsage, snapshotArg.BinAllocationUsage);
            return FunctionResponse.Ok();
        }

        /// <summary>
        /// Restores one dimension by replacing its formulas' local constraints and then restoring
        /// its prices.
        /// </summary>
        private async Task RestoreSnapshotForDimension(RecipeMultiblendSharedState sharedState, RecipeMultiblendSnapshotDataForDimension snapshotsForDimension, RecipeMultiblendDimensionData dimensionData)
        {
            RestoreLocalConstraintsFromSnapshot(sharedState, snapshotsForDimension, dimensionData);
            await RestorePricesFromSnapshot(sharedState, snapshotsForDimension, dimensionData);
        }

        /// <summary>
        /// Only formulas whose TypedId has an entry in the snapshot are changed, and all other
        /// formulas keep their current constraints. Each matched formula gets its material
        /// constraints replaced. Only the main formula also gets the other constraint collections,
        /// material infos and ingredient list settings.
        /// </summary>
        private void RestoreLocalConstraintsFromSnapshot(RecipeMultiblendSharedState sharedState, RecipeMultiblendSnapshotDataForDimension snapshotsForDimension, RecipeMultiblendDimensionData dimensionData)
        {
            foreach (var formulaData in dimensionData.Formulas.Values.Where(x => snapshotsForDimension.RecipeConstraintsByFormulaTypedId.Keys.Contains(x.Model.TypedId)))
            {
                var snapshotConstraintsForFormula = snapshotsForDimension.RecipeConstraintsByFormulaTypedId[formulaData.Model.TypedId];
                // A null JSON value produces an empty collection, so a formula that had no
                // constraints when the snapshot was taken ends up with none, rather than keeping
                // its current ones.
                formulaData.Model.MaterialConstraints = snapshotConstraintsForFormula.MaterialConstraintsJson != null ? snapshotConstraintsForFormula.MaterialConstraintsJson.FromJson<MaterialConstraintCollection>() : new MaterialConstraintCollection();
                if (formulaData.IsMainFormula)
                {
                    formulaData.Model.MainMaterialConstraints = snapshotConstraintsForFormula.MainMaterialConstraintsJson != null ? snapshotConstraintsForFormula.MainMaterialConstraintsJson.FromJson<MainMaterialConstraintCollection>() : new MainMaterialConstraintCollection();
                    formulaData.Model.ConsolidatedMaterialConstraints = snapshotConstraintsForFormula.ConsolidatedMaterialConstraintsJson != null ? snapshotConstraintsForFormula.ConsolidatedMaterialConstraintsJson.FromJson<ConsolidatedMaterialConstraintCollection>() : new ConsolidatedMaterialConstraintCollection();
                    formulaData.Model.NutrientConstraints = snapshotConstraintsForFormula.NutrientConstraintsJson != null ? snapshotConstraintsForFormula.NutrientConstraintsJson.FromJson<NutrientConstraintCollection>() : new NutrientConstraintCollection();
                    formulaData.Model.ExternalMaterialConstraints = snapshotConstraintsForFormula.ExternalMaterialConstraintsJson != null ? snapshotConstraintsForFormula.ExternalMaterialConstraintsJson.FromJson<ExternalMaterialConstraintCollection>() : new ExternalMaterialConstraintCollection();
                    formulaData.Model.InternalMaterialConstraints = snapshotConstraintsForFormula.InternalMaterialConstraintsJson != null ? snapshotConstraintsForFormula.InternalMaterialConstraintsJson.FromJson<InternalMaterialConstraintCollection>() : new InternalMaterialConstraintCollection();
                    formulaData.Model.MaterialCostConstraints = snapshotConstraintsForFormula.MaterialCostConstraintsJson != null ? snapshotConstraintsForFormula.MaterialCostConstraintsJson.FromJson<MaterialCostConstraintCollection>() : new MaterialCostConstraintCollection();
                    formulaData.Model.NutrientCostConstraints = snapshotConstraintsForFormula.NutrientCostConstraintsJson != null ? snapshotConstraintsForFormula.NutrientCostConstraintsJson.FromJson<NutrientCostConstraintCollection>() : new NutrientCostConstraintCollection();
                    formulaData.Model.MaterialInfos = snapshotConstraintsForFormula.MaterialInfosJson != null ? snapshotConstraintsForFormula.MaterialInfosJson.FromJson<MaterialInfoCollection>() : new MaterialInfoCollection();
                    formulaData.Model.ListIngredientsSettings = snapshotConstraintsForFormula.ListIngredientsSettingsJson != null ? snapshotConstraintsForFormula.ListIngredientsSettingsJson.FromJson<ListIngredientsSettings>() : new ListIngredientsSettings();
                }
            }
        }

        /// <summary>
        /// Rolls the dimension's prices back in two passes. Each price change currently recorded is
        /// first set back to its OriginalVisualPrice, and then each change stored in the snapshot
        /// is applied at its VisualPriceOnProduct. For example, with two current changes and one
        /// snapshot change, ChangePrice is called three times: twice to revert and once to reapply.
        /// </summary>
        private async Task RestorePricesFromSnapshot(RecipeMultiblendSharedState sharedState, RecipeMultiblendSnapshotDataForDimension snapshotsForDimension, RecipeMultiblendDimensionData dimensionData)
        {
            // The snapshot's changes are read before anything is reverted, and an empty list is
            // used when the snapshot has no changed-price JSON.
            var changedPrices = snapshotsForDimension.MultiblendPricesData.ChangedPricesJson != null ? snapshotsForDimension.MultiblendPricesData.ChangedPricesJson.FromJson<List<ChangedPriceData>>() : new List<ChangedPriceData>();
            var calculatePricesHelper = new RecipeMultiblendCalculatePricesHelper(BusinessServices, sharedState, dimensionData, Entity);
            if (dimensionData.DimensionFormulaRelatedData.ChangedPrices.Count > 0)
            {
                foreach (var changedPrice in dimensionData.DimensionFormulaRelatedData.ChangedPrices)
                {
                    await calculatePricesHelper.ChangePrice(changedPrice.IngredientPricelistId, changedPrice.IngredientPriceSiteId, changedPrice.MaterialTypedId, changedPrice.OriginalVisualPrice);
                    // If the original price did not come from an overlay, the cached price for
                    // that site, pricelist and material gets IngredientPriceSiteId set to -1. The
                    // chain of TryGetValue calls stops at the first missing level, and in that
                    // case the cache is left untouched.
                    if (changedPrice.IsOriginalPriceFromOverlay == false && dimensionData.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId.TryGetValue(changedPrice.IngredientPriceSiteId, out var pricesByPricelistId) && pricesByPricelistId.TryGetValue(changedPrice.IngredientPricelistId, out var priceByMaterialId) && priceByMaterialId.TryGetValue(changedPrice.MaterialTypedId, out var priceData))
                    {
                        priceData.IngredientPriceSiteId = -1;
                    }
                }
            }
            // Cleared after reverting so that changes from before the restore are not carried into
            // the reapply step.
            dimensionData.DimensionFormulaRelatedData.ChangedPrices.Clear();

            if (changedPrices.Count > 0)
            {
                foreach (var changedPrice in changedPrices)
                {
                    await calculatePricesHelper.ChangePrice(changedPrice.IngredientPricelistId, changedPrice.IngredientPriceSiteId, changedPrice.MaterialTypedId, changedPrice.VisualPriceOnProduct);
                }
            }

            // When comparison with production applies for the current permissions and entity, and
            // product prices are not flagged for recalculation, the stored product prices are
            // reset.
            if (RecipeMultiblendDataHelper.CheckCompareWithProduction(BusinessServices.Context.Permissions, Entity) && dimensionData.CompareWithProduction.RecalculateProductPrices == false)
            {
                dimensionData.CompareWithProduction.ResetProductPrices();
            }
        }

        /// <summary>
        /// Local integer restrictions, material market constraints and consolidated constraints are
        /// always restored. Consumption, stock, contract stock and bin allocation constraints are
        /// restored only when their flag is true, and otherwise the entity keeps its current
        /// values.
        /// </summary>
        private void RestoreMultiblendConstraintsFromSnapshot(RecipeMultiblendSnapshotData snapshot, bool consumptionUsage, bool stockUsage, bool contractStockUsage, bool binAllocationUsage)
        {
            var multiblendConstraintsData = snapshot.MultiblendConstraintsData;
            var materialMarket = multiblendConstraintsData.MaterialMarketConstraintsJson != null ? multiblendConstraintsData.MaterialMarketConstraintsJson.FromJson<FormulaProjectMaterialMarketConstraintCollection>() : new FormulaProjectMaterialMarketConstraintCollection();
            var consolidated = multiblendConstraintsData.ConsolidatedMaterialConstraintsJson != null ? multiblendConstraintsData.ConsolidatedMaterialConstraintsJson.FromJson<FormulaProjectConsolidatedMaterialConstraintCollection>() : new FormulaProjectConsolidatedMaterialConstraintCollection();

            Entity.UseLocalIntegerRestrictions = multiblendConstraintsData.UseLocalIntegerRestrictions;
            Entity.MaterialMarketConstraints.OverwriteFrom(materialMarket);
            Entity.ConsolidatedMaterialConstraints.OverwriteFrom(consolidated);
            if (consumptionUsage)
            {
                var materialConstraints = multiblendConstraintsData.MaterialConstraintsJson != null ? multiblendConstraintsData.MaterialConstraintsJson.FromJson<FormulaProjectMaterialConstraintCollection>() : new FormulaProjectMaterialConstraintCollection();
                Entity.MaterialConstraints.OverwriteFrom(materialConstraints);
            }
            FormulaProjectMaterialStockConstraintCollection materialStockConstraints = null;
            // The stock JSON is deserialized once if either stock flag is set, and then split by
            // subtype below.
            if ((stockUsage || contractStockUsage) && multiblendConstraintsData.MaterialStockConstraintsJson != null)
            {
                materialStockConstraints = multiblendConstraintsData.MaterialStockConstraintsJson.FromJson<FormulaProjectMaterialStockConstraintCollection>();
            }
            if (stockUsage)
            {
                // Keeps only the entries of the Stock subtype.
                FormulaProjectMaterialStockConstraintCollection stockConstraints = new(materialStockConstraints?.Where(x => x.DomainSubType == BestmixStockSubType.Stock));
                Entity.MaterialStockConstraints.OverwriteFrom(stockConstraints);
            }
            if (contractStockUsage)
            {
                FormulaProjectMaterialStockConstraintCollection contractStockConstraints = new(materialStockConstraints?.Where(x => x.DomainSubType == BestmixStockSubType.Contract));
                // The contract entries go into the same MaterialStockConstraints collection as the
                // stock entries. When both flags are set, this OverwriteFrom runs after the stock
                // one.
                Entity.MaterialStockConstraints.OverwriteFrom(contractStockConstraints);
            }
            if (binAllocationUsage)
            {
                // Bin allocation constraints are stored under their own JSON key and restored into
                // InternalMaterialConstraints.
                var materialBinAllocationConstraints = multiblendConstraintsData.MaterialBinAllocationConstraintJson != null ? multiblendConstraintsData.MaterialBinAllocationConstraintJson.FromJson<FormulaProjectInternalMaterialConstraintCollection>() : new FormulaProjectInternalMaterialConstraintCollection();
                Entity.InternalMaterialConstraints.OverwriteFrom(materialBinAllocationConstraints);
            }
        }
    }
}
