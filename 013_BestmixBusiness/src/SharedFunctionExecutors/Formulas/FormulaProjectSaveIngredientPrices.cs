/*
 * Saves the formula project's changed ingredient prices through the
 * FormulaProjectSaveIngredientPrices API function, then resets local change tracking once the call
 * succeeds. Changed prices, and on ration projects the prices of removed materials, become
 * PriceData records. Each record is enriched with its ingredient's dry matter and price base from
 * the list cache, and all records go in one argument. If the call fails, its response is returned
 * at once and the changed flags, removed prices and dirty mark stay as they were.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction("FormulaProjectSaveIngredientPrices", false)]
    public class FormulaProjectSaveIngredientPrices : BestmixSharedFunctionExecutor<FormulaProject>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // UpdateVisualPrices returns a new list, so its result must be reassigned, not
            // discarded.
            var changedPrices = GetPricesToSave();
            changedPrices = UpdateVisualPrices(changedPrices);

            // Collect prices from removed materials
            List<PriceData>? removedMaterialPrices = null;
            // Only ration projects send removed prices; for any other project that part of the
            // argument stays null.
            if (Entity is RationProject)
            {
                removedMaterialPrices = GetPricesToRemove();
                removedMaterialPrices = UpdateVisualPrices(removedMaterialPrices);
            }

            var response = await ExecuteFunction(ApiFunction.FormulaProjectSaveIngredientPrices, new SetIngredientPricesArg(-1, changedPrices, removedMaterialPrices));
            if (!response.Success)
                return response;

            // Clear changed flags on material prices after save
            Entity.Materials
                .Where(x => x.IsIngredient)
                .SelectMany(x => x.Prices)
                .Where(x => x.Value.Changed || x.Value.ChangedByRemove)
                .ForEach(x =>
                {
                    x.Value.Changed = false;
                    x.Value.ChangedByRemove = false;
                });

            // On rations, clear RemovedPrices after save
            if (Entity is RationProject)
            {
                Entity.Materials
                    .Where(x => x.IsIngredient)
                    .ForEach(x => x.RemovedPrices.Clear());
            }

            // The material-price dirty mark is cleared last, and only after a successful save;
            // other kinds of project changes keep their dirty state.
            Entity.ChangeManagement.FormulaProjectChanges.ClearDirty(FormulaProjectChanges.MaterialPrice);

            return response;
        }

        /// <summary>
        /// Updates the visual prices
        /// </summary>
        private List<PriceData> UpdateVisualPrices(List<PriceData> changedPrices)
        {
            // Ids are deduplicated first, so two prices for the same ingredient at different sites
            // need one cache entry.
            var ingredientIds = changedPrices.Select(x => x.IngredientId).ToHashSet();
            var otherIngredients = BusinessServices.ListObjectCache.Get<ListIngredient>(ingredientIds);

            // An inner join drops any price whose ingredient the cache does not return, so that
            // price is not saved. Each match is rebuilt from the original price with the
            // ingredient's dry matter value and price base name, and is flagged HasChanges.
            changedPrices = changedPrices
                .Join(otherIngredients, x => x.IngredientId, y => y.Id, (x, y) => new PriceData(x)
                {
                    DryMatterValue = y.DryMatterValue,
                    PriceBaseName = y.PriceBaseName,
                    HasChanges = true
                })
                .ToList();

            // Runs after the join, so each record already carries its ingredient's dry matter
            // value and price base.
            changedPrices.ForEach(x => x.UpdateVisualPrice());

            return changedPrices;
        }

        /// <summary>
        /// Gets the pricedata to save
        /// </summary>
        private List<PriceData> GetPricesToSave()
        {
            // Each record is keyed by the project's ingredient pricelist (0 when unset), the
            // price's site, the project's customer and the material id. The visual price fills
            // both the visual and the on-product field, and a missing price customer becomes -1.
            return Entity.Materials.PricesToSave().Select(x => new PriceData(Entity.IngredientPricelistId.GetValueOrDefault(), x.SiteId, Entity.CustomerId, x.MaterialTypedId.Id)
            {
                VisualPrice = x.FormulaProjectMaterialPrice.VisualPrice,
                VisualPriceOnProduct = x.FormulaProjectMaterialPrice.VisualPrice,
                FixedCostValue = x.FormulaProjectMaterialPrice.FixedCostValue,
                IngredientPriceSiteId = x.FormulaProjectMaterialPrice.IngredientPriceSiteId,
                IngredientPriceCustomerId = x.FormulaProjectMaterialPrice.IngredientPriceCustomerId.GetValueOrDefault(-1)
            }).ToList();
        }

        /// <summary>
        /// Gets the removed prices to save
        /// </summary>
        private List<PriceData> GetPricesToRemove()
        {
            // Same mapping as GetPricesToSave, applied to the materials' removed prices instead of
            // the changed ones.
            return Entity.Materials.RemovedPrices().Select(x => new PriceData(Entity.IngredientPricelistId.GetValueOrDefault(), x.SiteId, Entity.CustomerId, x.MaterialTypedId.Id)
            {
                VisualPrice = x.FormulaProjectMaterialPrice.VisualPrice,
                VisualPriceOnProduct = x.FormulaProjectMaterialPrice.VisualPrice,
                FixedCostValue = x.FormulaProjectMaterialPrice.FixedCostValue,
                IngredientPriceSiteId = x.FormulaProjectMaterialPrice.IngredientPriceSiteId,
                IngredientPriceCustomerId = x.FormulaProjectMaterialPrice.IngredientPriceCustomerId.GetValueOrDefault(-1)
            }).ToList();
        }
    }
}
