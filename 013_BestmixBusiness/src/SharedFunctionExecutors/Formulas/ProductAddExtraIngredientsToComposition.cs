/*
 * Adds a product master's extra ingredients to a product's composition using one of five
 * adjustment strategies, then gives newly added materials a scrap entry. The executor records the
 * composition's material ids and lets FormulaExtraIngredientsHelper change the composition in
 * place according to ExtraIngredientActionName. It then compares the result with that record.
 * Materials that already have a scrap entry keep it, and the rest get one built from the
 * material's own scrap value. Batch weight display and product recalculation run once the
 * composition is final, the product is flagged as not rounded, and the added ids are returned as
 * JSON.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction("ProductAddExtraIngredientsToComposition")]
    public class ProductAddExtraIngredientsToComposition : BestmixSharedFunctionExecutor<Product>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // The argument supplies the constraint type name for the helper and the product
            // master, whose extra ingredient values and action name drive the rest of the call.
            var functionArgs = args.Json.FromJson<ProductAddExtraIngredientsToCompositionArg>();
            var defaultConstraintTypeName = functionArgs.DefaultConstraintTypeName;
            var productMaster = functionArgs.ProductMaster;

            // The helper is built around the same Entity that is compared and updated below, so
            // each helper call changes this product's composition in place.
            var formulaExtraIngredientsHelper = new FormulaExtraIngredientsHelper(BusinessServices, defaultConstraintTypeName, Entity, productMaster.ExtraIngredientValues);
            var formulaHelper = new FormulaHelper(BusinessServices);
            var formulaCalculateCompositionHelper = new FormulaCalculateCompositionAmountsHelper(BusinessServices, formulaHelper);

            // We save the initial composition so we can compare it to the final one to define what materials have been added in the sharedFunction
            var initialMaterialTypedIds = Entity.Composition.Select(x => x.MaterialTypedId).ToList();
            // The action name is matched as a string against enum member names. An unmatched name
            // throws, so no helper runs and no scrap entries are added.
            switch (productMaster.ExtraIngredientActionName)
            {
                case nameof(BestmixExtraIngredientAction.AddOnTopBatchWeightIsAdjusted):
                    await formulaExtraIngredientsHelper.AddOnTopBatchWeightIsAdjusted();
                    break;
                case nameof(BestmixExtraIngredientAction.AddAsPartHighestAmountMaterialIsAdjusted):
                    await formulaExtraIngredientsHelper.AddAsPartHighestAmountMaterialIsAdjusted();
                    break;
                case nameof(BestmixExtraIngredientAction.AddAsPartMaterialsAreProportionallyAdjusted):
                    await formulaExtraIngredientsHelper.AddAsPartMaterialsAreProportionallyAdjusted();
                    break;
                case nameof(BestmixExtraIngredientAction.AddAsPartFloaterMaterialIsAdjusted):
                    await formulaExtraIngredientsHelper.AddAsPartFloaterMaterialIsAdjusted();
                    break;
                case nameof(BestmixExtraIngredientAction.AddAsPartSelectedIngredientIsAdjusted):
                    await formulaExtraIngredientsHelper.AddAsPartSelectedIngredientIsAdjusted();
                    break;
                default:
                    throw new NotImplementedException($"ExtraIngredientAction {productMaster.ExtraIngredientActionName} hasn't been implemented yet.");
            }

            // Except is a set difference, so only ids that were not present before are kept, each
            // once. For example, [A, B] becoming [A, B, C] yields [C], while a material whose
            // amount merely changed is not listed.
            var addedMaterialTypedIds = Entity.Composition.Select(x => x.MaterialTypedId).ToList().Except(initialMaterialTypedIds).ToList();

            // Ids that already have a scrap entry are collected first. When MaterialScrapValues is
            // null, an empty set is used so that every added material gets a new entry.
            var materialsAlreadyCoveredByTaskDownTheChain = Entity.MaterialScrapValues?
                .Select(s => s.MaterialTypedId)
                .ToHashSet() ?? new HashSet<NorrorelTypedId>();

            // We define scrap again only for the new materials added by the formula extra ingredient shared function for two reasons :
            // 1) In this SharedFunction, only materials inserted from selected products in formula are duplicated
            // 2) defines the extra materials added by this SharedFunction when there wasn't any scrap inserted before
            foreach (var addedMaterialTypedId in addedMaterialTypedIds)
            {
                if (materialsAlreadyCoveredByTaskDownTheChain.Contains(addedMaterialTypedId))
                {
                    continue;
                }

                // The percentage is read from the material only when it implements IHasScrap.
                // Otherwise it is null, and the entry is still added with that null value.
                var scrapPercentage = (Entity.Composition.FirstOrDefault(c => c.MaterialTypedId == addedMaterialTypedId)?.Material as IHasScrap)?.Scrap;
                // The collection is created only when the first entry is needed, so a product with
                // no newly added materials keeps a null collection.
                Entity.MaterialScrapValues ??= new MaterialScrapValueCollection();

                Entity.MaterialScrapValues.Add(new MaterialScrapValue(addedMaterialTypedId, scrapPercentage)
                {
                    BlockMaterialFallback = true
                });
            }

            var batchWeightHelper = new BatchWeightHelper(BusinessServices);
            // This runs after the chosen action has changed the composition, so the batch weight
            // reflects the final amounts.
            await batchWeightHelper.VisualizeBatchWeight(Entity);
            // recalculate ForFormulaSortingValues if needed and HasScrapSelectableMaterials for that product
            await formulaExtraIngredientsHelper.RecalculateProduct();

            // Amounts have changed since any earlier rounding, so the rounded flag is cleared.
            Entity.IsRounded = false;

            // The caller receives the ids this call introduced. The list is empty when the action
            // added no new material.
            return FunctionResponse.Ok().WithJsonObject(addedMaterialTypedIds);
        }
    }
}
