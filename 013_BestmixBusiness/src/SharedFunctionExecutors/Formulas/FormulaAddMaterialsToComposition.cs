/*
 * Adds a list of materials to a formula, or to its concentrate sub-formula, as new material
 * constraints and composition values. It stops with a failure token at the first failed check: the
 * formula adding itself, the formula's concentrate recipe being added, product masters without an
 * active product, or materials the helper check rejects. When sub recipes are among the new
 * materials, it updates the included sub recipes, batch weights, reference nutrients and absolute
 * amounts before the formula is saved. It then refreshes related data, main material infos, scrap
 * materials, visual amounts, prices and enzyme rates. It returns the typed ids of the newly
 * created composition values as JSON. GetSourceTypedId maps cloned recipe entries back to their
 * source id, so materials already present are detected against the originals.
 */
using Newtonsoft.Json;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.BatchProcessing;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.IngredientOverlays;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    /// <summary>
    /// Binds this executor to the FormulaAddMaterialsToComposition shared function; Entity is the
    /// formula the function runs on.
    /// </summary>
    [ExecutesSharedFunction(nameof(SharedFunction.FormulaAddMaterialsToComposition))]
    public class FormulaAddMaterialsToComposition : BestmixSharedFunctionExecutor<Formula>
    {
        /// <summary>
        /// Every check that can fail before constraints are added returns without touching the
        /// formula. Only the sub recipe update failure further down has to undo additions already
        /// made.
        /// </summary>
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            _ = BusinessServices.ApplicationSettings;

            // The null-forgiving operator only silences the compiler; the RequireCondition call on
            // the next line does the actual null check.
            var inputArg = args.Json.FromJson<FormulaAddMaterialsArg>()!;
            RequireCondition(inputArg != null, "FormulaAddMaterialsArg cannot be null.");

            // Rejects the request if any material has the same typed id as the formula being
            // edited.
            if (inputArg.Materials.Any(x => x.MaterialTypedId == Entity.GetTypedId()))
            {
                return FunctionResponse.Fail(BestmixToken.ErrMsg_CannotAddMyself);
            }

            // A formula built as a concentrate may not take its own concentrate recipe as a sub
            // recipe; the comparison uses the raw id and only checks recipe-base materials.
            if (Entity.FormulateAsConcentrate && Entity.ConcentrateRecipeId is not null && inputArg.Materials.Any(x => x.MaterialTypedId.IsRecipeBase() && x.MaterialTypedId.Id == Entity.ConcentrateRecipeId))
            {
                return FunctionResponse.Fail(BestmixToken.ErrMsg_CannotAddAConcentrateAsSubrecipe);
            }

            // Only the first material's IsConcentrate flag picks the target, so the whole batch
            // goes either to the concentrate sub-formula or to Entity. An empty list targets
            // Entity. First throws if no concentrate sub-formula is included.
            var isConcentrate = inputArg.Materials.FirstOrDefault()?.IsConcentrate ?? false;
            var formula = isConcentrate ? Entity.IncludedSubFormulas.First(x => x.IsConcentrate) : Entity;

            if (!inputArg.Proportionally)
            {
                // Check if Product masters are added that do not have an active Product
                if (inputArg.Materials.Any(x => x.MaterialTypedId.IsProductMaster()))
                {
                    // Joins active product constraints to included products, maps each product to
                    // its product master typed id, and matches that id to input materials. Input
                    // product masters whose active product is already constrained are dropped.
                    // ToList materializes the matches first, so Materials isn't changed while the
                    // join still enumerates it.
                    formula.MaterialConstraints
                        .Where(x => x.IsActiveProduct && x.MaterialTypedId.IsProduct())
                        .Join(Entity.IncludedSubProducts, x => x.MaterialTypedId, x => x.GetTypedId(), (_, product) => product)
                        .Join(inputArg.Materials, x => new NorrorelTypedId { Id = x.ProductMasterId, DomainTypeName = BestmixDomainType.ProductMaster.Name }, x => x.MaterialTypedId, (_, material) => material)
                        .ToList()
                        .ForEach(x => { inputArg.Materials.Remove(x); });
                }
            }

            // The key is (source typed id, concentrate flag), so the same material may exist once
            // as normal and once as concentrate. A cloned sub recipe counts as the recipe it was
            // cloned from.
            var existingMaterials = formula.MaterialConstraints.Select(x => (GetSourceTypedId(x), x.IsConcentrate)).ToHashSet();

            // If a list of Product masters is added, 
            // check that every Product master also has an assigned Active product, return error otherwise.
            // Formula concentrates are only checked when set as active.
            var productMasters = inputArg.Materials
                .Where(x => x.MaterialTypedId.IsProductMaster() && !existingMaterials.Contains((x.MaterialTypedId, x.IsConcentrate)))
                .Select(x => x.MaterialTypedId.Id)
                .ToList();
            // Only product masters not yet in the formula are sent to the check.
            if (productMasters.Any())
            {
                var result = await ExecuteFunction(
                    ApiFunction.ProductCheckIfAllProductMastersHaveActiveProduct,
                    new Product(),
                    new FunctionArgument().WithIntList(productMasters));
                // A missing Bool result is treated the same as false.
                if (!result.Result.Bool.GetValueOrDefault())
                {
                    return FunctionResponse.Fail(BestmixToken.ErrMsg_ProductMasterWithoutActiveProduct);
                }
            }

            // Proportional mode keeps existing materials too, because their amounts are reset from
            // the input later. Otherwise only materials that aren't already present go on.
            var materialsToAdd = inputArg.Proportionally
                ? inputArg.Materials.ToList()
                : inputArg.Materials.Where(x => !existingMaterials.Contains((x.MaterialTypedId, x.IsConcentrate))).ToList();

            var addedMaterialTypedIds = new List<NorrorelTypedId>();
            if (materialsToAdd.Any())
            {
                if (Entity.FormulateAsConcentrate && materialsToAdd.Where(x => x.MaterialTypedId.IsRecipeBase()).Any(x => x.MaterialTypedId.Id == Entity.ConcentrateRecipeId))
                {
                    return FunctionResponse.Fail(BestmixToken.ErrMsg_CannotAddConcentrateRecipeAsSubRecipe);
                }

                // Continues numbering from the highest existing Sequence, or the default value
                // when there are none. With sequences 1, 2 and 5, two new constraints get 6 and 7.
                var sequence = formula.MaterialConstraints.Select(x => x.Sequence).DefaultIfEmpty().Max();
                var formulaHelper = new FormulaHelper(BusinessServices);
                var overlayHelper = new OverlaysHelper(BusinessServices);

                // The resolved constraint type is shared by the new constraints and the new
                // composition values.
                var defaultConstraintTypeName = formulaHelper.CheckDefaultConstraintTypeName(inputArg.DefaultConstraintTypeName, Entity, isConcentrate, formula);
                // Even in proportional mode, constraints are created only for materials not
                // already present. ++sequence runs once per item when ToList enumerates.
                var materialConstraintsToAdd = materialsToAdd
                    .Where(x => !existingMaterials.Contains((x.MaterialTypedId, x.IsConcentrate)))
                    .Select(x => new MaterialConstraint(x.MaterialTypedId, x.IsConcentrate)
                        {
                            Use = true,
                            Sequence = ++sequence,
                            ConstraintTypeName = defaultConstraintTypeName
                        })
                    .ToList();

                // If the composition contains materials in the recipe itself,
                // an exception will be thrown
                var isValid = await formulaHelper.CheckValidMaterials(
                    formula,
                    Entity.IncludedSubFormulas,
                    materialConstraintsToAdd);
                // Nothing has been added to the formula yet, so failing here needs no rollback.
                if (!isValid)
                {
                    return FunctionResponse.Fail(BestmixToken.ErrMsg_CannotAddMaterialsInRecipe);
                }

                if (inputArg.Proportionally)
                {
                    // Runs with the full input list and before the new constraints are attached.
                    formulaHelper.AdjustCompositionProportionally(formula, inputArg.Materials);
                }

                // The new-only subset drives the sub recipe, product master and main material
                // handling below.
                var materialToAddNew = materialsToAdd
                    .Where(x => !existingMaterials.Contains((x.MaterialTypedId, x.IsConcentrate)))
                    .ToList();

                // The constraints have already had their overlay descriptions requested above the
                // composition step, and are added before the composition values are built.
                formula.MaterialConstraints.AddRange(materialConstraintsToAdd);

                // The amount base follows Entity's IsPercentual, even when the target is the
                // concentrate sub-formula.
                var amountBaseName = (Entity.IsPercentual ? BestmixAmountBase.Percentage : BestmixAmountBase.Absolute).Name;
                // Composition values are checked against the composition itself, so a material
                // already in the composition gets no second value.
                existingMaterials = formula.Composition.Select(x =>
                    (GetSourceTypedId(x), x.IsConcentrate)).ToHashSet();

                var compositionValuesToAdd = materialsToAdd
                    .Where(x => !existingMaterials.Contains((x.MaterialTypedId, x.IsConcentrate)))
                    .Select(x => new CompositionValue(x.MaterialTypedId, x.IsConcentrate)
                    {
                        AlwaysShow = true,
                        AmountBaseName = amountBaseName,
                        EvaporationFactorConcentrate = formula.EvaporationFactor,
                        ConstraintTypeName = defaultConstraintTypeName
                    })
                    .ToList();

                // Set ingredient descriptions for combined collections of material constraints and composition values
                await overlayHelper.SetIngredientOverlayDescriptionsForCustomer(
                    formula.CustomerId,
                    materialConstraintsToAdd.OfType<IHasIngredientOverlayDescription>().Concat(compositionValuesToAdd).ToList());

                // Composition values are added only after their overlay descriptions are set
                // together with the new constraints.
                formula.Composition.AddRange(compositionValuesToAdd);

                // Set amount of materials that are added proportionally
                if (inputArg.Proportionally)
                {
                    // Every composition entry whose (typed id, concentrate flag) matches an input
                    // material gets that material's Amount as its absolute amount. This includes
                    // existing entries as well as the ones just added.
                    formula.Composition
                        .Join(
                            materialsToAdd,
                            x => (x.MaterialTypedId, x.IsConcentrate),
                            x => (x.MaterialTypedId, x.IsConcentrate),
                            (compositionValue, material) => (compositionValue, material))
                        .ForEach(x =>
                        {
                            x.compositionValue.AmountAbsolute = x.material.Amount;
                        });
                }

                var formulaCalculateCompositionAmountsHelper = new FormulaCalculateCompositionAmountsHelper(
                    BusinessServices, formulaHelper);

                // Runs only when a new material is recipe-based, such as a sub recipe or a product
                // master.
                if (materialToAddNew.Any(x => x.MaterialTypedId.IsRecipeBase()))
                {
                    // If we add a sub recipe, we need to update the visual datamine. 
                    // Normally we wait with this until after a composition is saved,
                    // but the user will already need the analysis in the dataminer before the recipe is saved.
                    var subProductIds = Entity.IncludedSubProducts.Select(x => x.Id).ToHashSet();

                    // We need to recalc the recipe amounts here,
                    // otherwise calculating the amount for the stepped products or sub recipes will not be correct.
                    try
                    {
                        var updateRecipesHelper = new FormulaUpdateIncludedSubRecipesHelper(
                            BusinessServices);
                        await updateRecipesHelper.UpdateIncludedSubRecipes(Entity);
                    }
                    catch (NorrorelException e)
                    {
                        // On failure, only the recipe-base constraints and composition values
                        // added by this call are removed. Non-recipe additions stay in the
                        // formula, and the exception's message token is returned.
                        var materialConstraintRecipeBase = materialConstraintsToAdd.Where(materialConstraint => materialConstraint.IsRecipeBase);
                        var compositionValueRecipeBase = compositionValuesToAdd.Where(compositionValue => compositionValue.IsRecipeBase);
                        formula.MaterialConstraints.RemoveRange(materialConstraintRecipeBase);
                        formula.Composition.RemoveRange(compositionValueRecipeBase);
                        return FunctionResponse.Fail(e.MessageToken);
                    }

                    // Product masters stand in for their active-version included products, which
                    // are added to the ids passed to the visualization and amount steps.
                    var productMasterIdsToAdd = new HashSet<NorrorelTypedId>(materialToAddNew
                        .Where(x => x.MaterialTypedId.IsProductMaster()).Select(x => x.MaterialTypedId));
                    var formulaIdsToAdd = materialToAddNew
                        .Where(x => !x.MaterialTypedId.IsProductMaster() && x.MaterialTypedId.IsRecipeBase())
                        .Select(x => x.MaterialTypedId);

                    if (productMasterIdsToAdd.Any())
                    {
                        formulaIdsToAdd = formulaIdsToAdd.Concat(Entity.IncludedSubProducts
                            .Where(x => x.ActiveVersion &&
                                        productMasterIdsToAdd.Contains(new NorrorelTypedId
                                        {
                                            Id = x.ProductMasterId,
                                            DomainTypeName = BestmixDomainType.ProductMaster.Name
                                        }))
                            .Select(x => x.GetTypedId()));
                    }
                    // Materializing here stops the Contains in the next query from re-running the
                    // Concat chain for each sub formula. The formulas query itself is enumerated
                    // again by each helper that uses it.
                    formulaIdsToAdd = formulaIdsToAdd.ToList();
                    var formulas = Entity.IncludedSubFormulas.Where(x => formulaIdsToAdd.Contains(x.GetTypedId()));

                    await new BatchWeightHelper((IBestmixSharedBusinessServices)BusinessServices)
                        .VisualizeBatchWeight(formulas.Select(x => x.Cast<IHasBatchWeight>()).ToList());
                    await new ReferenceNutrientHelper(BusinessServices)
                        .VisualizeReferenceNutrientValue(formulas.Select(x => x.Cast<IHasReferenceNutrient>()).ToList());
                    // Absolute amounts are calculated only for the ids collected above.
                    await formulaCalculateCompositionAmountsHelper.CalculateAmountsAbsolute(Entity, formulaIdsToAdd);
                    DosingPlaceHelper.SetDosingPlaceFlagForIncludedSubFormulas(Entity);

                    // Update included products analysis to accommodate changed amounts
                    Entity.IncludedSubProducts
                        .Where(x => !subProductIds.Contains(x.Id))
                        .ToList()
                        .Where(includedProduct => includedProduct.UseAnalysisOptionName == BestmixProductMasterUseOption.Historical.Name)
                        .Select(includedProduct => includedProduct.FormulaAnalysis)
                        .ForEach(analysis => analysis.ForEach(x => x.ValueOnProduct = x.CalculatedValue));
                }

                // Update all subformula related data for the newly added recipes
                var recipesToAdd = materialToAddNew
                    .Where(x => x.MaterialTypedId.IsRecipe())
                    .Join(
                        Entity.IncludedSubRecipes,
                        x => x.MaterialTypedId,
                        x => x.GetTypedId(),
                        (_, y) => y)
                    .ToList();

                await formulaHelper.RefreshFormulaRelatedData(Entity, true, true, false, false);
                await formulaHelper.ApplyProductionProperties(Entity, false, true, false);

                // Add main material constraints to Used list
                var mainMatConstrHelper_FormulaAddMaterialsToComposition = FormulaUsedMainMaterialConstraintsHelper.CreateInstance(ApplicationSettings);
                foreach (var recipe in recipesToAdd)
                {
                    // Whether used main constraints are resurrected comes from application
                    // settings and is checked per recipe.
                    if (mainMatConstrHelper_FormulaAddMaterialsToComposition.SaveMainConstraintsWithSubrecipe)
                    {
                        mainMatConstrHelper_FormulaAddMaterialsToComposition.ResurrectUsedMainMaterialConstraintsRecursive(
                            Entity,
                            recipe);
                    }

                    // Each main material info of the sub recipe is copied into Entity, tagged with
                    // that recipe's material type name and id, and keeps its print option.
                    Entity.MainMaterialInfos.AddRange(recipe.MainMaterialInfos.Select(x => new MainMaterialInfo(
                        x.MaterialTypeName, x.Id, x.IsConcentrate, recipe.MaterialTypeName, recipe.Id)
                        { PrintOptionName = x.PrintOptionName }));
                }

                // fill missing scrap materials
                FormulaScrapHelper.FillMissingScrapMaterials(Entity);

                // Just recalc all (no need for recursive update)
                await formulaCalculateCompositionAmountsHelper.CalculateVisualAmountsFormulaAndSubRecipes(Entity);
                await formulaCalculateCompositionAmountsHelper.CalculateReferenceVisualAmountsFormulaAndSubRecipes(Entity);

                // Read after RefreshFormulaRelatedData, so the cache reflects the added materials.
                var formulaCache = Entity.FormulaRelatedData.FormulaCache;
                await formulaCalculateCompositionAmountsHelper.CalculateVisualAmountsMain(Entity, formulaCache, true);
                await formulaCalculateCompositionAmountsHelper.CalculateVisualAmountsExternalSumFormula(Entity, null);

                var recipeCalculatePricesHelper = new FormulaCalculatePricesHelper(BusinessServices);
                // Price data is updated before prices are calculated from it. The optimization is
                // then marked invalid because the composition changed.
                await recipeCalculatePricesHelper.UpdatePriceData(Entity);
                await recipeCalculatePricesHelper.CalculatePrices(
                    Entity);
                formulaHelper.SetOptimizationInvalid(Entity);

                // fix enzyme inclusion minmax rates. They need to afterwards be fixed to the right steps.
                await formulaHelper.ApplyEnzymes(Entity, formulaCache);

                // Enzyme constraints on inclusion rate that have no Maximum are pinned. Minimum,
                // Maximum and their root values are all set to the inclusion step nearest the
                // current Minimum.
                var enzymeConstraintsToFix = formula.MaterialConstraints.Where(x =>
                        x.IsEnzymeOnInclusionRate &&
                        !x.Maximum.HasValue)
                    .ToList();
                if (enzymeConstraintsToFix.Any())
                {
                    enzymeConstraintsToFix.ForEach(x =>
                    {
                        x.RootMinimum = x.RootMaximum =
                            x.Minimum = x.Maximum = FormulaHelper.NearestEnzymeInclusionStep(x, x.Minimum);
                    });

                    // Visual amounts are recalculated because the pinned bounds changed after the
                    // first calculation.
                    await formulaCalculateCompositionAmountsHelper.CalculateVisualAmountsFormulaAndSubRecipes(Entity);
                }

                // In proportional mode, existing materials whose amounts were reset are not
                // included. If nothing was added, the list stays empty.
                addedMaterialTypedIds.AddRange(compositionValuesToAdd.Select(x => x.MaterialTypedId));
                // Marks the formula's own typed id as a changed sub formula.
                Entity.SetChangedSubFormula(Entity.GetTypedId());
            }

            return FunctionResponse.Ok().WithJsonObject(addedMaterialTypedIds);
        }

        /// <summary>
        /// For a recipe-base constraint with a CloneFromId other than -1, returns that id under the
        /// same domain type name. A sub recipe cloned from recipe 17 therefore yields (type, 17),
        /// and any other constraint returns MaterialTypedId unchanged.
        /// </summary>
        internal static NorrorelTypedId GetSourceTypedId(MaterialConstraint materialConstraint)
        {
            if (materialConstraint.IsRecipeBase &&
                materialConstraint.CloneFromId.HasValue &&
                materialConstraint.CloneFromId != -1)
            {
                return NorrorelTypedId.Create(materialConstraint.MaterialTypedId.DomainTypeName, materialConstraint.CloneFromId);
            }

            return materialConstraint.MaterialTypedId;
        }

        /// <summary>
        /// Applies the same CloneFromId rule to composition values, which keeps the composition
        /// check consistent with the constraint check.
        /// </summary>
        internal static NorrorelTypedId GetSourceTypedId(CompositionValue compositionValue)
        {
            if (compositionValue.IsRecipeBase &&
                compositionValue.CloneFromId.HasValue &&
                compositionValue.CloneFromId != -1)
            {
                return NorrorelTypedId.Create(compositionValue.MaterialTypedId.DomainTypeName, compositionValue.CloneFromId);
            }

            return compositionValue.MaterialTypedId;
        }
    }
}
