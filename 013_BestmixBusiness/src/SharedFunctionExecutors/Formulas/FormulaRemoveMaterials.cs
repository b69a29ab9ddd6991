/*
 * Removes a set of materials from the formula held in Entity and from its sub formulas, then
 * recalculates everything that depends on the composition. The argument is parsed, materials whose
 * parent is a product are dropped, and removals made in recipe-base parents are spread to each
 * related formula holding the same material. Sub recipes that are themselves being removed are
 * collected with everything they include, so their own materials are skipped. For each parent
 * formula the materials are taken out of its composition, constraints and side data. Entity is
 * then refreshed in sequence: 100 percent correction, sub recipe totals, amounts, overlays,
 * analysis, prices and equations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Recipe = Bestmix.Domain.DomainObjects.Formulas.Recipe;

// ReSharper disable CompareOfFloatsByEqualityOperator

#pragma warning disable 1591

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction(nameof(SharedFunction.FormulaRemoveMaterials), false)]
    public class FormulaRemoveMaterials : BestmixSharedFunctionExecutor<Formula>
    {
        /// <summary>
        /// Mutates the inherited Entity in place; the returned result only reports whether the
        /// evaluation equation was run.
        /// </summary>
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var arg = args.Json.FromJson<FormulaRemoveMaterialsArg>();
            RequireCondition(arg != null, "FormulaRemoveMaterialsArg cannot be null.");
            // Stays false on the early return below, where no recalculation or equations run.
            var executedEvaluationEquation = false;

            // ToList takes a snapshot so that removing entries from Materials does not change the
            // sequence being enumerated; materials whose parent is a product are discarded here.
            arg.FormulaMaterialsArg.Materials
                .Where(x => x.MaterialParentFormulaTypedId.IsProduct())
                .ToList()
                .ForEach(x => arg.FormulaMaterialsArg.Materials.Remove(x));

            // Nothing left to remove, so the entity is returned unchanged apart from the product
            // entries dropped above.
            if (!arg.FormulaMaterialsArg.Materials.Any())
            {
                return FunctionResponse.Ok(new ExecutedFormulaFunctionResult(executedEvaluationEquation));
            }

            var relatedFormulasHelper = CreateRelatedFormulasHelper.Create(BusinessServices);
            // The snapshot matters because the body appends to the same Materials list; entries
            // appended here are not expanded a second time.
            arg.FormulaMaterialsArg.Materials
                .Where(x => x.MaterialParentFormulaTypedId.IsRecipeBase())
                .ToList()
                .ForEach(x =>
                {
                    // A plain material targets only itself, while a recipe-base material targets
                    // its whole set of related formulas, so every variant of it is removed.
                    var relatedTypedIds = !x.MaterialTypedId.IsRecipeBase()
                        ? new HashSet<NorrorelTypedId> { x.MaterialTypedId }
                        : relatedFormulasHelper.DetermineRelatedFormulas(Entity, x.MaterialTypedId, x.IsConcentrate, false, true).Select(y => y.Item1).ToHashSet();
                    relatedFormulasHelper.DetermineRelatedFormulas(Entity, x.MaterialParentFormulaTypedId, x.IsConcentrate, false, true).ForEach(y =>
                    {
                        var formula = Entity.GetSelfOrSubFormula(y.Item1);
                        arg.FormulaMaterialsArg.Materials.AddRange(
                            formula.MaterialConstraints
                            .Where(z => relatedTypedIds.Contains(z.MaterialTypedId))
                            .Select(z => new FormulaMaterialArg(y.Item1, z.MaterialTypedId, y.Item2)));
                    });
                });

            var formulaHelper = new FormulaHelper(BusinessServices);
            var formulaCalculateCompositionAmountsHelper = new FormulaCalculateCompositionAmountsHelper(BusinessServices, formulaHelper);
            var subRecipeTypedIds = new List<NorrorelTypedId>();
            // update proportionally changed formulas
            var formulaTypedIds = new HashSet<NorrorelTypedId>();

            // add typedId subRecipes to the list (that are not included yet for any reason)
            var removeIncludedFormulas = new HashSet<NorrorelTypedId>(
                arg.FormulaMaterialsArg.Materials
                    .Where(x => x.MaterialTypedId.IsRecipeBase())
                    .Select(x => x.MaterialTypedId));
            // The list acts as a queue and the set as a visited marker for a breadth-first walk
            // through included sub recipes. Removing A, which includes B, which includes C, gives
            // list [A], then [A, B], then [A, B, C], and the set {A, B, C}.
            var removeIncludedFormulasList = removeIncludedFormulas.ToList();
            var pos = -1;
            // Count is read again on each pass, so entries appended inside the loop are visited
            // too; the loop ends once no new recipe-base constraints turn up.
            while (++pos < removeIncludedFormulasList.Count)
            {
                foreach (var materialConstraint in Entity.GetSelfOrSubFormula(removeIncludedFormulasList[pos]).MaterialConstraints.Where(x => x.IsRecipeBase))
                {
                    // Add returns false for an id already seen, which keeps repeats and cycles
                    // from being queued again.
                    if (removeIncludedFormulas.Add(materialConstraint.MaterialTypedId))
                    {
                        removeIncludedFormulasList.Add(materialConstraint.MaterialTypedId);
                    }
                }
            }

            // remove all materials that should be included in removable sub formulas
            arg.FormulaMaterialsArg.Materials.RemoveAll(x => removeIncludedFormulas.Contains(x.MaterialParentFormulaTypedId));

            // get unit composition converter
            var correctReferenceValuesHelper = new CorrectReferenceValuesHelper(BusinessServices);
            // Built once and reused for every reference value correction inside the loop.
            var unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);

            // Main material infos owned by sub recipes that are being removed go with them.
            Entity.MainMaterialInfos.RemoveAll(x => removeIncludedFormulas.Contains(x.FormulaTypedId));

            // Grouping by parent lets the proportional adjustment see all removals from one
            // formula at once.
            var formulaMaterialArgsGroupedByFormula = arg.FormulaMaterialsArg.Materials.GroupBy(x => x.MaterialParentFormulaTypedId);
            foreach (var formulaMaterialArgs in formulaMaterialArgsGroupedByFormula)
            {
                // Get current formula
                var currentFormula = Entity.GetSelfOrSubFormula(formulaMaterialArgs.Key);
                // first change proportionally changed formulas
                var formulaMaterialArgsList = formulaMaterialArgs.ToList();
                if (arg.Proportionally)
                {
                    // Only in proportional mode; otherwise each material's amount is zeroed
                    // through FormulaSetMaterialValue below.
                    formulaHelper.AdjustCompositionProportionally(currentFormula, formulaMaterialArgsList);
                }

                // remove materials and update related fields
                foreach (var formulaRemoveMaterialArg in formulaMaterialArgsList)
                {
                    // The key mirrors how main material infos store their parent: no parent id
                    // when the parent is Entity itself or the material is a concentrate, and a
                    // type name only when an id is present.
                    var parentFormulaId = formulaRemoveMaterialArg.MaterialParentFormulaTypedId == Entity.GetTypedId() ? (int?)null : formulaRemoveMaterialArg.MaterialParentFormulaTypedId.Id;
                    if (formulaRemoveMaterialArg.IsConcentrate)
                    {
                        parentFormulaId = null;
                    }
                    var parentFormulaDomainTypeName = parentFormulaId.HasValue ? formulaRemoveMaterialArg.MaterialParentFormulaTypedId.DomainTypeName : null;
                    // remove mainMaterialInfo
                    var mainMaterialInfoDomainKey = new MainMaterialInfo(formulaRemoveMaterialArg.MaterialTypedId.DomainTypeName,
                            formulaRemoveMaterialArg.MaterialTypedId.Id, formulaRemoveMaterialArg.IsConcentrate, parentFormulaDomainTypeName, parentFormulaId).DomainKey;
                    // A missing info yields null, and the removal is then skipped.
                    var mainMaterialInfo = Entity.MainMaterialInfos.GetByDomainKey(mainMaterialInfoDomainKey);
                    if (mainMaterialInfo != null)
                    {
                        Entity.MainMaterialInfos.Remove(mainMaterialInfo);
                    }
                    // remove constraints
                    // Work with concentrates in central formula
                    currentFormula = Entity.GetSelfOrSubFormula(formulaMaterialArgs.Key);
                    // currentFormula is re-resolved for each argument because an earlier
                    // concentrate argument may have replaced it. A concentrate in the central
                    // formula is redirected to the first included concentrate sub formula; if
                    // there is none, the argument is skipped and its parent is not queued for
                    // correction.
                    if (formulaRemoveMaterialArg.IsConcentrate && currentFormula == Entity)
                    {
                        currentFormula = Entity.IncludedSubFormulas.FirstOrDefault(x => x.IsConcentrate);
                    }

                    if (currentFormula != null)
                    {
                        // set composition amounts to zero wct to percentage
                        if (!arg.Proportionally)
                        {
                            // The zeroed field follows the formula's display mode, percentage or
                            // absolute.
                            var visualPropertyName = Entity.IsPercentual ? nameof(CompositionValue.VisualAmountPercentageMain) : nameof(CompositionValue.VisualAmountAbsoluteMain);
                            var setMaterialValueArg = new FormulaSetMaterialValueArg(new FormulaMaterialArg(formulaRemoveMaterialArg.MaterialParentFormulaTypedId,
                                    formulaRemoveMaterialArg.MaterialTypedId,
                                    formulaRemoveMaterialArg.IsConcentrate),
                                visualPropertyName,
                                0d,
                                false,
                                false,
                                disableCalculateAnalysisAndPrices: true);
                            // Runs while the material is still in the composition; analysis and
                            // prices are disabled here because they are recalculated once at the
                            // end.
                            await ExecuteSharedFunction(SharedFunction.FormulaSetMaterialValue, Entity, setMaterialValueArg);
                        }

                        // store old composition values
                        var oldCompositionValues = currentFormula.Composition.Where(x => x.MaterialTypedId == formulaRemoveMaterialArg.MaterialTypedId).ToList();
                        // The clone is taken before removal, so CorrectReferenceValues receives
                        // both the removed values and an independent copy of them.
                        var oldCompositionValuesClone = NorrorelCloner.Clone(oldCompositionValues);
                        // remove composition value
                        currentFormula.Composition.RemoveRange(oldCompositionValues);
                        // Composition values and constraints are matched on material id only, so
                        // concentrate and non-concentrate entries of the same material both go.
                        currentFormula.MaterialConstraints.RemoveRange(currentFormula.MaterialConstraints.Where(x => x.MaterialTypedId == formulaRemoveMaterialArg.MaterialTypedId).ToList());
                        // used in recipes
                        if (currentFormula is Recipe toRemoveUsedMainMaterialFormula)
                        {
                            // Only Recipe instances carry used main material constraints.
                            toRemoveUsedMainMaterialFormula.UsedMainMaterialConstraints.RemoveRange(
                                toRemoveUsedMainMaterialFormula.UsedMainMaterialConstraints.Where(x => x.MaterialTypedId == formulaRemoveMaterialArg.MaterialTypedId).ToList());
                        }

                        // correct reference values
                        if (!arg.Proportionally)
                        {
                            // Skipped in proportional mode, where AdjustCompositionProportionally
                            // already redistributed the amounts.
                            correctReferenceValuesHelper.CorrectReferenceValues(Entity, currentFormula, oldCompositionValues, oldCompositionValuesClone, -1, unitConverterComposition, true);
                        }
                        // remove dosing places
                        if (currentFormula is RecipeBase toRemoveDosingPlacesFormula && formulaRemoveMaterialArg.MaterialTypedId.IsIngredient())
                        {
                            // Dosing places are removed only for ingredients in recipe-base
                            // formulas.
                            DosingPlaceHelper.RemoveDosingPlaces(toRemoveDosingPlacesFormula, formulaRemoveMaterialArg.MaterialTypedId.Id);
                        }
                        // remove scraps
                        if (currentFormula is RecipeBase toRemoveScraps)
                        {
                            // Find returns null when the material has no scrap value.
                            var scrap = toRemoveScraps.MaterialScrapValues.Find(formulaRemoveMaterialArg.MaterialTypedId);
                            if (scrap != null)
                            {
                                toRemoveScraps.MaterialScrapValues.Remove(scrap);
                            }
                        }
                        // check floater
                        if (formulaRemoveMaterialArg.MaterialTypedId.Id == currentFormula.FloaterId && formulaRemoveMaterialArg.MaterialTypedId.DomainTypeName == currentFormula.FloaterTypeName)
                        {
                            // The floater is cleared only when both its id and type name match the
                            // removed material.
                            currentFormula.FloaterId = null;
                            currentFormula.FloaterTypeName = null;
                        }
                        // set MaterialConstraintsSequence
                        formulaHelper.SetMaterialConstraintsSequence(currentFormula, true);
                        // remove composition remark
                        var compositionRemarkValue = currentFormula.CompositionRemark.Find(formulaRemoveMaterialArg.MaterialTypedId, formulaRemoveMaterialArg.IsConcentrate);
                        // Remarks are looked up by material and concentrate flag; none found means
                        // nothing to remove.
                        if (compositionRemarkValue != null)
                        {
                            currentFormula.CompositionRemark.Remove(compositionRemarkValue);
                        }

                        if (formulaRemoveMaterialArg.MaterialParentFormulaTypedId != Entity.GetTypedId())
                        {
                            // Marks a sub recipe whose totals must be refreshed after the loop.
                            subRecipeTypedIds.Add(formulaRemoveMaterialArg.MaterialParentFormulaTypedId);
                        }
                        // A set, so each touched parent is corrected once even if several
                        // materials left it.
                        formulaTypedIds.Add(formulaRemoveMaterialArg.MaterialParentFormulaTypedId);
                    }
                }
            }

            // Runs after every removal so cleanup sees the final state of all formulas.
            SharedFormulaHelper.CleanupUnusedMaterials(Entity, true);
            // correct 100 percent
            if (!arg.Proportionally)
            {
                // Proportional mode already keeps totals balanced, so this correction is only for
                // the zeroing path.
                foreach (var formulaTypedId in formulaTypedIds)
                {
                    var formula = Entity.GetSelfOrSubFormula(formulaTypedId);
                    await formulaCalculateCompositionAmountsHelper.Correct100Percent(Entity, formula, false);
                }
            }

            // update total costs in subrecipes
            if (subRecipeTypedIds.Any())
            {
                // Flattened once and shared by every sub recipe update below.
                var flattenedComposition = formulaCalculateCompositionAmountsHelper.GetFlattenedComposition(Entity);
                foreach (var subRecipeTypedId in subRecipeTypedIds.Distinct())
                {
                    formulaCalculateCompositionAmountsHelper.UpdateVisualAmountPercentageMainValues(Entity, subRecipeTypedId, flattenedComposition);
                    // Flags each updated sub recipe as changed.
                    Entity.SetChangedSubFormula(subRecipeTypedId, true);
                }
            }
            // update included subrecipes
            await new FormulaUpdateIncludedSubRecipesHelper(BusinessServices).UpdateIncludedSubRecipes(Entity);
            // get formula cache
            var formulaCache = Entity.FormulaRelatedData.FormulaCache;

            // set evaporationfactor
            if (Entity.HasEvaporationTill)
            {
                // Applied only to formulas that define an evaporation till.
                await formulaHelper.SetEvaporationFactor(Entity, Entity, formulaCache, true, false);
            }

            // calculate amounts
            await formulaCalculateCompositionAmountsHelper.CalculateVisualAmountsFormulaAndSubRecipes(Entity);
            // Amounts are computed in sequence: formula and sub recipes first, then main amounts,
            // then the external sum formula.
            await formulaCalculateCompositionAmountsHelper.CalculateVisualAmountsMain(Entity, formulaCache, true);
            await formulaCalculateCompositionAmountsHelper.CalculateVisualAmountsExternalSumFormula(Entity);

            // update ingredient overlays
            var recipeBase = Entity as RecipeBase;
            var recipeCalculateProductionPropertiesHelper = new FormulaCalculateProductionPropertiesHelper(BusinessServices, Entity, Entity);
            // recipeBase is null when Entity is not a RecipeBase, in which case null is passed.
            await recipeCalculateProductionPropertiesHelper.CalculateRoundedWeights(recipeBase?.ApplyProductionParameters);
            if (Entity.IngredientOverlays != null && Entity.IngredientOverlays.Any())
            {
                // An ingredient counts as removed only if no included sub formula still holds it.
                // Removing ingredients 5 and 7 while a sub formula keeps 7 leaves only 5.
                var removedIngredients = arg.FormulaMaterialsArg.Materials.Where(x => x.MaterialTypedId.IsIngredient()).Select(x => x.MaterialTypedId.Id).Except(
                    Entity.IncludedSubFormulas.SelectMany(x => x.MaterialConstraints, (x, y) => y.MaterialTypedId).Where(x => x.IsIngredient()).Select(x => x.Id));

                // Overlays are matched to removed ids by IngredientId and copied to a list before
                // removal from the same collection.
                Entity.IngredientOverlays.RemoveRange(Entity.IngredientOverlays.Join(removedIngredients, x => x.IngredientId, x => x, (x, y) => x).ToList());
            }

            // Analysis runs after amounts and overlays so it works on the final composition.
            await new FormulaHelper(BusinessServices).CalculateAnalysis(Entity, formulaCache, FormulaHelper.CalculateAnalysisMode.Needed, true);

            // calculate prices
            var recipeCalculatePricesHelper = new FormulaCalculatePricesHelper(BusinessServices);
            // Price data is refreshed before prices are calculated from it.
            await recipeCalculatePricesHelper.UpdatePriceData(Entity, true);
            await recipeCalculatePricesHelper.CalculatePrices(Entity);

            // Remove potentially from last batch-run the Raw Material Costs Value flag as it is no longer up-to-date
            formulaHelper.SetOptimizationInvalid(Entity);

            // Recalculate evaluation results and financials
            await formulaHelper.RunEquations(Entity, arg.AutomaticRunEvaluationEquation, arg.AutomaticRunFinancialEquation);
            // True only when Entity has an evaluation equation and automatic evaluation was
            // requested.
            executedEvaluationEquation = Entity.EvaluationEquationId.HasValue && arg.AutomaticRunEvaluationEquation;

            return FunctionResponse.Ok(new ExecutedFormulaFunctionResult(executedEvaluationEquation));
        }
    }
}
