/*
 * Applies one edit of a material constraint field from the multiblend recipe editor to the
 * in-memory optimization data held in the client-side shared state, then reports which main
 * formulas the edit touches. Execute validates and parses the request, syncs the shared state, and
 * applies the edit to the current dimension through UpdateMaterialConstraint. It then clears
 * sensitivity data and, for enzyme maximum edits, the ingredient analysis caches of every affected
 * main formula. For multi-dimension entities it repeats the edit in the other dimensions that
 * share the optimizable recipe.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors.Formulas;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction("RecipeMultiblendSetMaterialConstraintValue")]
public class RecipeMultiblendSetMaterialConstraintValue : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The shared state travels only as PassThroughObject, which is not serialized, so the
        // function must run in a client context to receive it.
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendSetMaterialConstraintValue requires RecipeMultiblendSharedState");
        var multiblendSharedState = (RecipeMultiblendSharedState)args.PassThroughObject;

        var arg = args.Json.FromJson<FormulaDataSetMaterialConstraintValueArg>();
        Ensure.That(arg is not null, "SharedFunction RecipeMultiblendSetMaterialConstraintValue requires FormulaDataSetMaterialConstraintValueArg");
        Ensure.That(RecipeMultiblendMaterialsHelper.LocalMaterialConstraintSettableProperties.Contains(arg.FieldName), $"Cannot set unsupported fieldName {nameof(arg.FieldName)}");

        // Edits are accepted only on recipe-level parents; a material whose parent formula is a
        // product is rejected here before any state is touched.
        Ensure.That(arg.FormulaMaterialArg.MaterialParentFormulaTypedId.DomainTypeName != BestmixDomainType.Product.Name, "A product can not be changed");

        var mainFormulaTypedId = arg.FormulaMaterialArg.MainFormulaTypedId;
        var parentFormulaTypedId = arg.FormulaMaterialArg.MaterialParentFormulaTypedId;
        var materialTypedId = arg.FormulaMaterialArg.MaterialTypedId;
        var isConcentrate = arg.FormulaMaterialArg.IsConcentrate;
        var fieldName = arg.FieldName;

        // A main-type constraint only counts as such when the parent is an included formula; on
        // the main formula itself the flag stays false whatever the constraint type.
        var isMainConstraintType = parentFormulaTypedId != mainFormulaTypedId && BestmixFormulaMaterialConstraintTypeExt.IsMainConstraint(BestmixFormulaMaterialConstraintType.GetByName(arg.ConstraintTypeName));
        var isVisualField = fieldName is "VisualProductionMinimum" or "VisualCapacity" or "VisualStepValue";
        // Material info fields are the visual ones, plus any field other than "Use" on a main-type
        // constraint of an included formula; these edits stay scoped to the one main formula.
        var isMaterialInfoField = isVisualField || (isMainConstraintType && fieldName is not "Use");

        // Pre-parse NewValue + UseValue from the wire form once so we hand a typed value to the shared helper.
        double? numericValue = null;
        var useFlag = false;
        // "Use" carries a boolean and leaves numericValue null; every other field is read as a
        // double with invariant culture, so a string "12.5" becomes 12.5 regardless of UI locale,
        // and a null NewValue stays null.
        if (fieldName == "Use") {
            useFlag = (bool)arg.NewValue;
        } else if (arg.NewValue is not null) {
            numericValue = Convert.ToDouble(arg.NewValue, CultureInfo.InvariantCulture);
        }

        var formulaDataVisualValuesHelper = new FormulaDataVisualValuesHelper(BusinessServices);
        var unitConverterComposition = await formulaDataVisualValuesHelper.GetUnitConverterComposition();
        var unitConverterNutrient = await formulaDataVisualValuesHelper.GetUnitConverterNutrient();
        var formulaDataHelper = new FormulaDataHelper(BusinessServices, null);
        var compositionAmountsHelper = new FormulaDataCalculateCompositionAmountsHelper(BusinessServices, formulaDataVisualValuesHelper);

        // Syncing must happen before the dimension data is read, otherwise the edit would be
        // applied to stale formula data.
        await multiblendSharedState.SyncDataForOptimization();

        var currentDimensionId = multiblendSharedState.CurrentDimensionId;
        var dimensionData = await multiblendSharedState.Dimensions.GetDimensionData(currentDimensionId);

        // Apply the edit using the shared helper. Run against the current dimension's data.
        var materialConstraint = UpdateMaterialConstraint(mainFormulaTypedId, parentFormulaTypedId, materialTypedId, isConcentrate, fieldName, isMainConstraintType, isVisualField, numericValue, useFlag, dimensionData, formulaDataVisualValuesHelper, unitConverterComposition, unitConverterNutrient, compositionAmountsHelper);

        // Only enzyme constraints on inclusion rate with a maximum edit need their ingredient
        // analysis caches dropped further down.
        var isEnzymeVisualMaximumEdit = materialConstraint.IsEnzymeOnInclusionRate && (fieldName == "VisualMaximum" || fieldName == "VisualRootMaximum");

        List<NorrorelTypedId> affectedMainFormulaTypedIds;
        // An edit on an included formula's own constraint affects every main recipe that includes
        // it; for example, a parent included in main recipes 7 and 9 yields two Recipe typed ids.
        // Other edits affect only the requested main formula.
        if (parentFormulaTypedId != mainFormulaTypedId && !isMaterialInfoField) {
            affectedMainFormulaTypedIds = dimensionData.DimensionFormulaRelatedData.MainRecipeIdsForIncludedRecipeId.GetValueForKey(parentFormulaTypedId.Id)
                .Select(mainRecipeId => NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, mainRecipeId)).ToList();
        } else {
            affectedMainFormulaTypedIds = [mainFormulaTypedId];
        }

        var invalidateAffectedMainFormulaAnalysisCaches = false;
        var isEnzyme = materialConstraint.IsEnzyme;

        foreach (var affectedMainFormulaTypedId in affectedMainFormulaTypedIds) {
            var materialTree = dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(affectedMainFormulaTypedId);

            // Walk each structural path from parent to main — a material may appear in multiple levels.
            var nodeIdsInPath = materialTree.GetNodeIdsForMaterialInParent(materialTypedId, parentFormulaTypedId);
            // Each node where the material sits under the parent maps to the formulas above it;
            // Distinct keeps a formula reached through several paths from being cleared twice.
            var formulaTypedIdsToClean = nodeIdsInPath.SelectMany(materialTree.GetMaterialTypedIdsForParents).Distinct();
            foreach (var cachedFormulaData in formulaTypedIdsToClean.Select(dimensionData.Formulas.GetValueForKey)) {
                formulaDataHelper.ClearSensitivity(cachedFormulaData);
            }

            if (affectedMainFormulaTypedId == mainFormulaTypedId) {
                // The flag is taken from the requested main formula only and is true when the
                // material occurs at more than one node in its tree; for other affected main
                // formulas it is not changed.
                invalidateAffectedMainFormulaAnalysisCaches = nodeIdsInPath.Count > 1;
            }

            if (isEnzymeVisualMaximumEdit) {
                var affectedCache = dimensionData.DimensionFormulaRelatedData.IngredientsCacheByMainFormulaTypedId.GetValueForKey(affectedMainFormulaTypedId);
                if (affectedCache is not null) {
                    affectedCache.IngredientAnalysisValuesCache = null;
                }
            }
        }

        // Dimension propagation runs after the current dimension is updated; a use-flag mismatch
        // across the current and later dimensions makes the call fail even though the current
        // dimension is already modified.
        if (Entity.IsMultiDimension) {
            var dimensionIdsToModify = new RecipeMultiblendDimensionHelper(Entity).GetSetOfCurrentAndFutureDimensionIds(multiblendSharedState.FirstDimensionId);

            if (!RecipeMultiblendDataHelper.ValidateAllDimensionsHaveSameUseFlags(BusinessServices, dimensionIdsToModify)) {
                return FunctionResponse.Fail(new TokenWithParameters(BestmixToken.ErrMsg_MultiblendOptimizeDimensionsHaveDifferentUseFlags));
            }

            var listDimension = BusinessServices.ListObjectCache.Get<ListDimension>(currentDimensionId);
            // When the current dimension does not use its own composition constraints, the edit is
            // copied to every other dimension that holds the same optimizable recipe, provided
            // there are at least two.
            if (!listDimension.UseDimensionCompositionConstraints) {
                var dimensionIds = multiblendSharedState.GlobalFormulaRelatedData.DimensionIdsForOptimizableRecipeId.GetValueForKey(parentFormulaTypedId.Id);
                if (dimensionIds is not null && dimensionIds.Count > 1) {
                    foreach (var dimensionId in dimensionIds.Where(id => id != currentDimensionId)) {
                        var dimension = await multiblendSharedState.Dimensions.GetDimensionData(dimensionId);
                        // Material info edits are copied only into dimensions that contain the
                        // same main formula; other edits go to each listed dimension.
                        if (!isMaterialInfoField || dimension.Formulas.ContainsKey(mainFormulaTypedId)) {
                            UpdateMaterialConstraint(mainFormulaTypedId, parentFormulaTypedId, materialTypedId, isConcentrate, fieldName, isMainConstraintType, isVisualField, numericValue, useFlag, dimension, formulaDataVisualValuesHelper, unitConverterComposition, unitConverterNutrient, compositionAmountsHelper);
                            if (isEnzymeVisualMaximumEdit && dimension.Formulas.TryGetValue(parentFormulaTypedId, out var otherDimFormulaData)) {
                                // In the other dimension the parent may itself be a main formula,
                                // in which case only its own cache is cleared; otherwise every
                                // main recipe including it is cleared.
                                IEnumerable<NorrorelTypedId> otherDimAffectedMainFormulaTypedIds = otherDimFormulaData.IsMainFormula
                                    ? [parentFormulaTypedId]
                                    : dimension.DimensionFormulaRelatedData.MainRecipeIdsForIncludedRecipeId.GetValueForKey(parentFormulaTypedId.Id)
                                        .Select(mainRecipeId => NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, mainRecipeId));
                                foreach (var otherDimAffectedMainFormulaTypedId in otherDimAffectedMainFormulaTypedIds) {
                                    var otherIngredientsCache = dimension.DimensionFormulaRelatedData.IngredientsCacheByMainFormulaTypedId.GetValueForKey(otherDimAffectedMainFormulaTypedId);
                                    if (otherIngredientsCache is not null) {
                                        otherIngredientsCache.IngredientAnalysisValuesCache = null;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // The affected ids reported are those of the current dimension only, even when other
        // dimensions were also updated.
        return FunctionResponse.Ok(new FormulaDataSetMaterialConstraintValueResult(affectedMainFormulaTypedIds, invalidateAffectedMainFormulaAnalysisCaches, isEnzyme));
    }

    /// <summary>
    /// Finds or creates the parent formula's constraint for the material, picks where the edit
    /// lands (the parent constraint, or a main-level constraint on the main formula for main-type
    /// edits on included formulas), and hands both to the shared helper. It returns the
    /// parent-level constraint, whose enzyme flags Execute reads.
    /// </summary>
    private static MaterialConstraint UpdateMaterialConstraint(NorrorelTypedId mainFormulaTypedId, NorrorelTypedId parentFormulaTypedId, NorrorelTypedId materialTypedId, bool isConcentrate, string fieldName, bool isMainConstraintType, bool isMaterialInfoField, double? value, bool use, RecipeMultiblendDimensionData dimensionData, FormulaDataVisualValuesHelper visualValuesHelper, UnitConverterComposition unitConverterComposition, UnitConverterNutrient unitConverterNutrient, FormulaDataCalculateCompositionAmountsHelper compositionAmountsHelper) {
        var formulaDataParent = dimensionData.Formulas.GetValueForKey(parentFormulaTypedId);
        var formulaDataMain = dimensionData.Formulas.GetValueForKey(mainFormulaTypedId);

        // MaterialConstraint — created when missing.
        var materialConstraintParent = formulaDataParent.MaterialConstraints.Find(materialTypedId, isConcentrate);
        // A missing constraint is created as an AmountRecipe constraint with Use set, and is added
        // to the parent before the edit so the helper always has a target.
        if (materialConstraintParent is null) {
            materialConstraintParent = new MaterialConstraint(materialTypedId, isConcentrate) {
                ConstraintTypeName = BestmixFormulaMaterialConstraintType.AmountRecipe.Name,
                Use = true
            };
            formulaDataParent.MaterialConstraints.Add(materialConstraintParent);
        }

        // MainMaterialConstraint — resolved on the main formula when the edit targets a main-type constraint on an included formula.
        IHasMaterialConstraint materialConstraintAtParent;
        if (parentFormulaTypedId == mainFormulaTypedId) {
            materialConstraintAtParent = materialConstraintParent;
        } else if (isMainConstraintType) {
            // The candidate identifies the material and the included parent formula; looking it up
            // by DomainKey reuses an existing main constraint instead of adding a duplicate on
            // repeated edits.
            var candidate = new MainMaterialConstraint(materialConstraintParent.MaterialTypeName, materialConstraintParent.Id, materialConstraintParent.IsConcentrate, formulaDataParent.Model.TypedId.DomainTypeName, formulaDataParent.Id);
            var candidateDomainKey = candidate.DomainKey;
            var existing = formulaDataMain.MainMaterialConstraints.GetByDomainKey(candidateDomainKey);
            if (existing is null) {
                existing = candidate;
                formulaDataMain.MainMaterialConstraints.Add(existing);
            }

            materialConstraintAtParent = existing;
        } else {
            materialConstraintAtParent = materialConstraintParent;
        }

        MaterialInfo? materialInfoParent = null;
        // The material info is looked up only when this flag is set; otherwise the helper receives
        // null for it.
        if (isMaterialInfoField) {
            materialInfoParent = formulaDataParent.MaterialInfos.Find(materialTypedId, isConcentrate);
        }

        RecipeMultiblendMaterialsHelper.UpdateLocalMaterialConstraint(fieldName, value, use, materialConstraintAtParent, materialConstraintParent, materialInfoParent, materialTypedId, formulaDataParent, isConcentrate, visualValuesHelper, unitConverterComposition, unitConverterNutrient, compositionAmountsHelper);

        // The parent-level constraint is returned even when the edit went to a main-level
        // constraint.
        return materialConstraintParent;
    }
}
