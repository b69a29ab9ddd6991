/*
 * Replaces one material of a formula, or of one of its sub-formulas, with another material and
 * then recalculates the whole formula. Execute reads the replacement argument from JSON and
 * rejects a loop, a material already present, or a material the recipe may not take. It then
 * rewrites in place every structure on the formula and on Entity that is keyed by the old
 * material, and merges or removes any duplicates this creates. After that it runs the full
 * calculation chain in a fixed order: sub-recipes, amounts, evaporation, enzymes, production
 * properties, analysis, prices and equations. FormulaOnHigherLevel supplies the recursive loop
 * check, and all changes are made on the shared Entity and its sub-formulas.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.IngredientOverlays;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using System.Linq;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    /// <summary>
    /// Registers this executor for the FormulaReplaceMaterial shared function, so that function
    /// name is dispatched here with a Formula as Entity.
    /// </summary>
    [ExecutesSharedFunction(nameof(SharedFunction.FormulaReplaceMaterial))]
    public class FormulaReplaceMaterial : BestmixSharedFunctionExecutor<Domain.DomainObjects.Formulas.Formula>
    {
        /// <summary>
        /// Returns Ok in every successful case. When the old and new material ids are equal,
        /// nothing is changed and the result carries false.
        /// </summary>
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var formulaReplaceMaterialArg = args.Json.FromJson<FormulaReplaceMaterialArg>();
            var formulaMaterialArg = formulaReplaceMaterialArg.FormulaMaterialArg;
            var newMaterialTypedId = formulaReplaceMaterialArg.NewMaterialTypedId;
            var automaticRunEvaluationEquation = formulaReplaceMaterialArg.AutomaticRunEvaluationEquation;
            var automaticRunFinancialEquation = formulaReplaceMaterialArg.AutomaticRunFinancialEquation;
            // Stays false unless the replacement runs to the end and an evaluation equation was
            // both present and requested.
            var useEvalutionEqForScreenUpdate = false;

            // Only the typed ids are compared; the concentrate flag comes from the existing
            // material and is reused for the new one throughout.
            if ((formulaReplaceMaterialArg.NewMaterialTypedId != formulaMaterialArg.MaterialTypedId))
            {
                string materialTypeName;
                // The material may belong to a sub-formula, so every later change is made on this
                // formula and not directly on Entity.
                var formula =
                    Entity.GetSelfOrSubFormula(formulaMaterialArg.MaterialParentFormulaTypedId);

                // For a recipe-base replacement, the sub-formula found for the new material is
                // searched recursively with FormulaOnHigherLevel. A true result means the
                // replacement would nest a recipe inside itself, so the call fails before anything
                // is modified.
                if ((newMaterialTypedId.IsRecipeBase()) && (Entity.GetSelfOrSubFormula(newMaterialTypedId) is { } newFormula && FormulaOnHigherLevel(newFormula,
                    formulaMaterialArg.MaterialParentFormulaTypedId, formulaMaterialArg.MaterialParentFormulaTypedId)))
                    return
                        FunctionResponse.Fail(BestmixToken.ErrMsg_CannotReplaceMaterialLoop);

                var formulaHelper = new FormulaHelper(BusinessServices);
                var formulaCalculateCompositionAmountsHelper =
                    new FormulaCalculateCompositionAmountsHelper(BusinessServices, formulaHelper);
                // A material constraint for the new material with the same concentrate flag means
                // the material is already listed, so the replacement is refused. The composition
                // can still hold the new material; that case is merged further down.
                var newMaterialConstraint =
                    formula.MaterialConstraints.Find(formulaReplaceMaterialArg.NewMaterialTypedId,
                        formulaMaterialArg.IsConcentrate);

                if (newMaterialConstraint != null)
                    return
                        FunctionResponse.Fail(BestmixToken.ErrMsg_CannotReplaceMaterialAlreadyThere);

                // The new material is validated as a one-item list against the formula and
                // Entity's included sub-formulas; a false result fails the call before any change
                // is made.
                if (!await formulaHelper.CheckValidMaterials(formula, Entity.IncludedSubFormulas,
                    new List<MaterialConstraint>
                    {
                        new MaterialConstraint(formulaReplaceMaterialArg.NewMaterialTypedId,
                            formulaMaterialArg.IsConcentrate)
                    }))
                    return
                        FunctionResponse.Fail(BestmixToken.ErrMsg_CannotAddMaterialsInRecipe);
                // Collects every constraint and composition value whose material changes, so their
                // overlay descriptions can be reloaded for the customer in one call further down.
                var hasOverlayDescriptions = new List<IHasIngredientOverlayDescription>();

                // The existing constraint is renamed in place rather than replaced, which keeps
                // its position and its other settings.
                var currentMaterialConstraint = formula.MaterialConstraints.Find(formulaMaterialArg.MaterialTypedId,
                    formulaMaterialArg.IsConcentrate);
                if (currentMaterialConstraint != null)
                {
                    currentMaterialConstraint.MaterialTypeName = newMaterialTypedId.DomainTypeName;
                    currentMaterialConstraint.Id = newMaterialTypedId.Id;
                    // The id and type name that Find matches on have just changed, so the
                    // collection's key map is cleared before any further lookup.
                    formula.MaterialConstraints.ClearDomainKeyMap();
                    // Settings tied to the old material are reset: the enzyme type becomes
                    // Unknown, availability is unset, and the framework-value overwrite flags and
                    // their command ids are cleared.
                    currentMaterialConstraint.EnzymeTypeName = Bestmix.Domain.NorrorelEnums.EnzymeType.Unknown.Name;
                    currentMaterialConstraint.UserAvailable = null;
                    currentMaterialConstraint.IsActiveProduct = false;
                    currentMaterialConstraint.ShouldSkipLoadOfDefaultDosingPlace = false;
                    currentMaterialConstraint.LimitsCommandId = null;
                    currentMaterialConstraint.IsLimitsFrameworkValueOverwritten = false;
                    currentMaterialConstraint.MinMaxCommandId = null;
                    currentMaterialConstraint.IsMinMaxFrameworkValueOverwritten = false;

                    // The ingredient set has changed, so the cached ingredients are dropped and
                    // the sub-formula is marked as changed.
                    Entity.IngredientsCache = null;
                    Entity.SetChangedSubFormula(formula.GetTypedId());
                    hasOverlayDescriptions.Add(currentMaterialConstraint);
                }
                var currentCompositionValue = formula.Composition.Find(formulaMaterialArg.MaterialTypedId, formulaMaterialArg.IsConcentrate);

                if (currentCompositionValue != null)
                {
                    if (formula is Bestmix.Domain.DomainObjects.Formulas.RecipeBase recipe)
                    {
                        // Dosing places are removed only when the old composition entry was an
                        // ingredient.
                        if (currentCompositionValue.IsIngredient)
                            DosingPlaceHelper.RemoveDosingPlaces(recipe, currentCompositionValue.Id);

                        // The scrap value is found by typed id alone, without the concentrate
                        // flag. If one exists it is moved to the new material and keeps its value;
                        // otherwise a new entry with a null value is added.
                        var materialScrapValue = recipe.MaterialScrapValues.Find(formulaMaterialArg.MaterialTypedId);
                        if (materialScrapValue != null)
                        {
                            var index = recipe.MaterialScrapValues.IndexOf(materialScrapValue);
                            materialScrapValue.Id = newMaterialTypedId.Id;
                            materialScrapValue.MaterialTypeName = newMaterialTypedId.DomainTypeName;
                            recipe.MaterialScrapValues[index] = materialScrapValue;
                        }
                        else
                        {
                            recipe.MaterialScrapValues.Add(new MaterialScrapValue(newMaterialTypedId, null));
                        }
                    }
                    // This lookup must happen before the current entry is renamed. After the
                    // rename, a Find for the new material would return the current entry itself
                    // and miss a separate duplicate.
                    var newCompositionValue = formula.Composition.Find(formulaReplaceMaterialArg.NewMaterialTypedId, formulaMaterialArg.IsConcentrate);
                    currentCompositionValue.MaterialTypeName = newMaterialTypedId.DomainTypeName;
                    currentCompositionValue.Id = newMaterialTypedId.Id;
                    currentCompositionValue.Not100Percent = false;
                    // When the swap crosses between ingredient and recipe base, the reference
                    // values of the old kind no longer apply, so they are reset. An
                    // ingredient-to-ingredient or recipe-to-recipe swap keeps them.
                    if ((formulaMaterialArg.MaterialTypedId.IsIngredient() && newMaterialTypedId.IsRecipeBase())
                        || (formulaMaterialArg.MaterialTypedId.IsRecipeBase() && newMaterialTypedId.IsIngredient()))
                    {
                        formulaCalculateCompositionAmountsHelper.ResetCompositionValueReferenceValues(currentCompositionValue);
                    }
                    hasOverlayDescriptions.Add(currentCompositionValue);
                    formula.Composition.ClearDomainKeyMap();

                    // If the composition already held the new material, the two entries are merged
                    // into the renamed one and the duplicate is removed.
                    if (newCompositionValue != null)
                    {
                        if (newCompositionValue.AmountAbsolute != null)
                        {
                            var unitConverterRecipe = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);
                            // A null amount counts as zero, so 40 plus 10 gives 50. The visual
                            // amount is then rebuilt from that base value through ApplyFactor100
                            // and the unit converter. If the duplicate has no absolute amount, it
                            // is simply removed and the current amount stays as it was.
                            currentCompositionValue.AmountAbsolute = currentCompositionValue.AmountAbsolute.GetValueOrDefault() + newCompositionValue.AmountAbsolute.GetValueOrDefault();
                            currentCompositionValue.VisualAmountAbsolute = unitConverterRecipe.ConvertValueFromBaseToUnitSystem(formulaHelper.ApplyFactor100(Entity, formula,
                                currentCompositionValue.AmountAbsolute, true));
                        }

                        formula.Composition.Remove(newCompositionValue);
                    }
                }

                // The remark for the old material is removed rather than renamed, so no remark is
                // carried over to the new material.
                var compositionRemarkValue = formula.CompositionRemark.Find(formulaMaterialArg.MaterialTypedId, formulaMaterialArg.IsConcentrate);

                if (compositionRemarkValue != null)
                    formula.CompositionRemark.Remove(compositionRemarkValue);

                var overlaysHelper = new OverlaysHelper(BusinessServices);
                await overlaysHelper.SetIngredientOverlayDescriptionsForCustomer(formula.CustomerId,
                    hasOverlayDescriptions);

                // Numerator constraints are rewritten only when both materials are ingredients or
                // both are recipe bases. A mixed swap leaves materialTypeName null and skips that
                // step.
                if ((formulaMaterialArg.MaterialTypedId.IsIngredient()) && (newMaterialTypedId.IsIngredient()))
                {
                    materialTypeName = BestmixDomainType.Ingredient.Name;
                }
                else if ((formulaMaterialArg.MaterialTypedId.IsRecipeBase()) && (newMaterialTypedId.IsRecipeBase()))
                {
                    materialTypeName = BestmixDomainType.Recipe.Name;
                }
                else
                {
                    materialTypeName = null;
                }

                if (materialTypeName != null)
                {
                    // Pairs each internal constraint with its numerator entries that point at the
                    // old material. ToList takes a snapshot first because the loop below may
                    // remove entries from the same list.
                    formula.InternalMaterialConstraints
                        .SelectMany(x => x.Constraints.NumeratorConstraints,
                            (internalMaterialConstraint, extraConstraintValue) =>
                                new
                                {
                                    internalMaterialConstraint = internalMaterialConstraint,
                                    extraConstraintValue = extraConstraintValue
                                })
                        .Where(x => x.extraConstraintValue.MaterialTypeName ==
                                    materialTypeName
                                    && x.extraConstraintValue.Id == formulaMaterialArg.MaterialTypedId.Id
                                    && x.extraConstraintValue.IsConcentrate ==
                                    formulaMaterialArg.IsConcentrate)
                        .ToList()
                        .ForEach(x =>
                        {
                            // Looks for an entry for the new material in the same numerator list,
                            // with the same type name and concentrate flag.
                            var existingConstraint = x.internalMaterialConstraint.Constraints.NumeratorConstraints
                                .FirstOrDefault(y =>
                                    y.Id == newMaterialTypedId.Id
                                    && y.MaterialTypeName == materialTypeName
                                    && y.IsConcentrate == formulaMaterialArg.IsConcentrate);

                            if (existingConstraint != null)
                            {
                                // The old factor is added to the existing one and the old entry is
                                // then removed. For a MainComb constraint the sum is capped at 1,
                                // so 0.7 plus 0.5 becomes 1.
                                existingConstraint.Factor += x.extraConstraintValue.Factor;
                                if (x.internalMaterialConstraint.DomainSubTypeName ==
                                    BestmixInternalMaterialConstraintType.MainComb.Name &&
                                    existingConstraint.Factor > 1d)
                                    existingConstraint.Factor = 1d;
                                x.internalMaterialConstraint.Constraints.NumeratorConstraints
                                    .Remove(x.extraConstraintValue);
                            }
                            else
                            {
                                // Without an existing entry, only the id is rewritten; the type
                                // name already matches because both materials are the same kind.
                                x.extraConstraintValue.Id = newMaterialTypedId.Id;
                            }
                        });
                }

                // If the old material was the formula's floater, the floater moves to the new
                // material. A match needs the id, the type name and the concentrate flag.
                if ((formula.FloaterId == formulaMaterialArg.MaterialTypedId.Id) &&
                    (formula.FloaterTypeName == formulaMaterialArg.MaterialTypedId.DomainTypeName) &&
                    (formula.FloaterIsConcentrate == formulaMaterialArg.IsConcentrate))
                {
                    formula.FloaterTypeName = newMaterialTypedId.DomainTypeName;
                    formula.FloaterId = newMaterialTypedId.Id;
                }

                // Main material constraints on Entity refer to sub-formulas by formula id, so they
                // need rewriting only when the material sits in a sub-formula rather than the main
                // formula.
                if (!FormulaHelper.IsMainFormula(Entity, formula))
                    Entity.MainMaterialConstraints
                        .Where(x => (x.FormulaTypedId == formula.GetTypedId())
                        && (x.MaterialTypedId == formulaMaterialArg.MaterialTypedId) &&
                        (x.IsConcentrate == formulaMaterialArg.IsConcentrate)).ForEach(x =>
                    {
                        x.MaterialTypeName = newMaterialTypedId.DomainTypeName;
                        x.Id = newMaterialTypedId.Id;
                    });

                // Used main material constraints exist only on a Recipe, so this step is skipped
                // for other formula types.
                if (Entity is Bestmix.Domain.DomainObjects.Formulas.Recipe recipeAsItem)
                    recipeAsItem.UsedMainMaterialConstraints
                        .Where(x => (x.MaterialTypedId == formulaMaterialArg.MaterialTypedId) &&
                        (x.IsConcentrate == formulaMaterialArg.IsConcentrate)).ForEach(x =>
                    {
                        x.MaterialTypeName = newMaterialTypedId.DomainTypeName;
                        x.Id = newMaterialTypedId.Id;
                    });

                Entity.FormulaMaterialInfos
                    .Where(x => (x.MaterialTypedId == formulaMaterialArg.MaterialTypedId) &&
                    (x.IsConcentrate == formulaMaterialArg.IsConcentrate)).ForEach(x =>
                {
                    x.MaterialTypeName = newMaterialTypedId.DomainTypeName;
                    x.Id = newMaterialTypedId.Id;
                });

                // Removes main material infos for the old material, and those whose formula id is
                // the old material, which are entries brought in from an old sub-recipe. They are
                // collected into a list first so RemoveRange does not remove from the sequence it
                // is reading.
                var currentMainMaterialInfos = Entity.MainMaterialInfos
                    .Where(x => (x.FormulaTypedId == formulaMaterialArg.MaterialTypedId) ||
                        ((x.MaterialTypedId == formulaMaterialArg.MaterialTypedId) && (x.IsConcentrate == formulaMaterialArg.IsConcentrate)))
                    .ToList();

                Entity.MainMaterialInfos.RemoveRange(currentMainMaterialInfos);
                Entity.ConsolidatedMaterialConstraints
                    .Where(x => (x.MaterialTypedId == formulaMaterialArg.MaterialTypedId) &&
                    (x.IsConcentrate == formulaMaterialArg.IsConcentrate)).ForEach(x =>
                {
                    x.MaterialTypeName = newMaterialTypedId.DomainTypeName;
                    x.Id = newMaterialTypedId.Id;
                });
                
                // The related-formula update result, or a recipe base on either side of the swap,
                // decides whether included sub-recipes are rebuilt. An ingredient-to-ingredient
                // swap with no related-formula change skips that block.
                var relatedFormulasHelper = CreateRelatedFormulasHelper.Create(BusinessServices);
                if (await relatedFormulasHelper.UpdateRelatedFormulas(Entity,
                    formulaMaterialArg.MaterialParentFormulaTypedId, true, true)
                    || formulaMaterialArg.MaterialTypedId.IsRecipeBase() || newMaterialTypedId.IsRecipeBase())
                {
                    var formulaUpdateIncludedSubRecipesHelper = new FormulaUpdateIncludedSubRecipesHelper(BusinessServices);
                    await formulaUpdateIncludedSubRecipesHelper.UpdateIncludedSubRecipes(Entity);
                    if (newMaterialTypedId.IsRecipeBase())
                    {
                        // Only a Recipe, not every recipe base, may carry main constraints with
                        // it, and only when the setting allows it.
                        if (newMaterialTypedId.IsRecipe())
                        {
                            var mmch = FormulaUsedMainMaterialConstraintsHelper.CreateInstance(ApplicationSettings);
                            if (mmch.SaveMainConstraintsWithSubrecipe)
                            {
                                var addedSubFormula = Entity.GetSubFormula(newMaterialTypedId);
                                if (addedSubFormula is Bestmix.Domain.DomainObjects.Formulas.Recipe subRecipe)
                                {
                                    // The sub-recipe's used main constraints are restored
                                    // recursively, and its main material infos are copied onto
                                    // Entity tagged with the sub-recipe as their formula. The
                                    // removal step above matches entries on exactly this tag.
                                    mmch.ResurrectUsedMainMaterialConstraintsRecursive(Entity, subRecipe);
                                    Entity.MainMaterialInfos.AddRange(
                                        subRecipe.MainMaterialInfos.Select(x =>
                                            new MainMaterialInfo(x.MaterialTypeName, x.Id, x.IsConcentrate, subRecipe.MaterialTypeName, subRecipe.Id)
                                            { PrintOptionName = x.PrintOptionName }));
                                }
                            }
                        }

                        // Absolute amounts are recalculated across the formulas related to the new
                        // sub-recipe, then the visual and reference visual amounts of the formula
                        // and its sub-recipes, in that order.
                        var allFormulasToCalculateVisualForEachOther = relatedFormulasHelper
                            .DetermineRelatedFormulas(Entity, newMaterialTypedId)
                            .Select(x => x.Item1);

                        await formulaCalculateCompositionAmountsHelper.CalculateAmountsAbsolute(Entity, allFormulasToCalculateVisualForEachOther);

                        await formulaCalculateCompositionAmountsHelper.CalculateVisualAmountsFormulaAndSubRecipes(Entity);

                        await formulaCalculateCompositionAmountsHelper
                            .CalculateReferenceVisualAmountsFormulaAndSubRecipes(Entity);
                    }
                }

                // Runs after every rename and removal, so materials no longer used anywhere are
                // dropped before related data is refreshed.
                SharedFormulaHelper.CleanupUnusedMaterials(Entity, true);

                await formulaHelper.RefreshFormulaRelatedData(Entity);

                // Read only after the refresh, so the later calculations use the cache built from
                // the changed materials.
                var formulaCache = Entity.FormulaRelatedData.FormulaCache;

                if (currentCompositionValue != null)
                {
                    // For an ingredient-to-ingredient swap in a non-percentual formula whose
                    // amount is based on dry matter, the current dry-matter visual amount is
                    // passed back through FormulaSetMaterialValue. This reapplies the value for
                    // the renamed entry with the caller's equation flags.
                    if ((formulaMaterialArg.MaterialTypedId.IsIngredient())
                        && (newMaterialTypedId.IsIngredient()) && (!Entity.IsPercentual) && currentCompositionValue.AmountBaseName == BestmixAmountBase.AbsoluteOnDryMatter.Name)
                    {
                        var argumentForVisualAmountAbsoluteDM = new FormulaSetMaterialValueArg(new FormulaMaterialArg(formulaMaterialArg.MaterialParentFormulaTypedId,
                            NorrorelTypedId.Create(currentCompositionValue.MaterialTypeName, currentCompositionValue.Id), currentCompositionValue.IsConcentrate),
                            nameof(currentCompositionValue.VisualAmountAbsoluteDMMain), currentCompositionValue.VisualAmountAbsoluteDMMain, automaticRunEvaluationEquation, automaticRunFinancialEquation);
                        await ExecuteSharedFunction(SharedFunction.FormulaSetMaterialValue, Entity, argumentForVisualAmountAbsoluteDM);
                    }
                }

                if (Entity.HasEvaporationTill)
                {
                    // Evaporation is recalculated only when Entity has HasEvaporationTill set;
                    // enzymes are applied in every case.
                    await formulaHelper.SetEvaporationFactor(Entity, Entity, formulaCache, true, false);
                }

                await formulaHelper.ApplyEnzymes(Entity, formulaCache, true);

                if (newMaterialTypedId.IsRecipeBase())
                {
                    // Dosing place flags are set for included sub-formulas only when the new
                    // material is a recipe base.
                    DosingPlaceHelper.SetDosingPlaceFlagForIncludedSubFormulas(Entity);
                }

                FormulaScrapHelper.FillMissingScrapMaterials(Entity);

                // When rounding steps or production minimums are in use, production properties are
                // applied before the visual amounts are recalculated, so those amounts reflect the
                // adjusted values.
                if (formulaHelper.UseRoundingFactorAsStepValue(Entity, Entity)
                    || (formulaHelper.UseThresholdAsProductionMinimum(Entity, Entity)))
                {
                    await formulaHelper.ApplyProductionProperties(Entity, false);
                    await formulaCalculateCompositionAmountsHelper.CalculateVisualAmountsFormulaAndSubRecipes(Entity);
                }

                await formulaCalculateCompositionAmountsHelper.CalculateVisualAmountsMain(Entity, formulaCache);
                await formulaCalculateCompositionAmountsHelper.CalculateVisualAmountsExternalSumFormula(Entity);
                var formulaCalculateProductionPropertiesHelper =
                    new FormulaCalculateProductionPropertiesHelper(BusinessServices, Entity, Entity);

                // The production-parameters flag is null when Entity is not a RecipeBase.
                await formulaCalculateProductionPropertiesHelper.CalculateRoundedWeights((Entity as Bestmix.Domain.DomainObjects.Formulas.RecipeBase)?.ApplyProductionParameters);

                var formulaCalculateAnalysisHelper = new FormulaHelper(BusinessServices);
                await formulaCalculateAnalysisHelper.CalculateAnalysis(Entity, formulaCache, FormulaHelper.CalculateAnalysisMode.Needed);

                // Price data is updated before prices are calculated from it.
                var formulaCalculatePricesHelper = new FormulaCalculatePricesHelper(BusinessServices);
                await formulaCalculatePricesHelper.UpdatePriceData(Entity, true);
                await formulaCalculatePricesHelper.CalculatePrices(Entity, true, false, true, true, true, false);

                // Any earlier optimization result no longer matches the changed materials, so it
                // is marked invalid.
                formulaHelper.SetOptimizationInvalid(Entity);

                // Production properties are applied again after prices and analysis, and the
                // equations then run last with the caller's automatic-run flags.
                await formulaHelper.ApplyProductionProperties(Entity, false);
                await formulaHelper.RunEquations(Entity, formulaReplaceMaterialArg.AutomaticRunEvaluationEquation,
                    formulaReplaceMaterialArg.AutomaticRunFinancialEquation);
                // True only when Entity has an evaluation equation and its automatic run was
                // requested.
                useEvalutionEqForScreenUpdate = Entity.EvaluationEquationId != null
                                                && automaticRunEvaluationEquation;
            }

            return
                FunctionResponse.Ok(new ExecutedFormulaFunctionResult(useEvalutionEqForScreenUpdate));
        }

        /// <summary>
        /// Returns true when newFormulaTypedId equals the id of the given formula. Otherwise,
        /// unless that formula is the material's parent, it descends through every recipe-base
        /// constraint's sub-formula and returns true on the first match. Recursion stops at the
        /// parent formula, so formulas below the parent are not searched.
        /// </summary>
        private bool FormulaOnHigherLevel(Bestmix.Domain.DomainObjects.Formulas.Formula formula,
            NorrorelTypedId materialParentFormulaTypedId, NorrorelTypedId newFormulaTypedId)
        {
            var currentFormulaId = formula.GetTypedId();
            if (newFormulaTypedId == currentFormulaId)
                return true;
            if (currentFormulaId != materialParentFormulaTypedId)
            {
                foreach (var materialConstraint in formula.MaterialConstraints.Where(x => x.IsRecipeBase))
                {
                    var materialFormula = Entity.GetSubFormula(materialConstraint.MaterialTypedId);

                    if (FormulaOnHigherLevel(materialFormula, materialParentFormulaTypedId, newFormulaTypedId))
                        return true;
                }
            }

            return false;
        }
    }
}
