using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.BatchProcessing.ChangeComposition.Recipe;
using Bestmix.Domain.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Frontend.ViewModels.Helpers.BatchProcessingPerf.ChangeComposition.RecipeComposition
{
    /// <summary>
    /// Contains methods to help build rows for performing change composition and also used in background actions.
    /// The reason why these are static methods in ugly helper class instead of normal methods in
    /// <see cref="RecipeChangeCompositionLoader"/> is to be able to reuse them in all action processors (Commit composition, Background Actions, Preview page) so for
    /// that they need to be static to be able to enter or leave the class on demand without complexities.
    /// </summary>
    public class RecipeChangeCompositionRowBuilder
    {
        /// <summary>
        /// Builds three lists and embeds the three lists inside <see cref="BatchProcessingRecipeChangeCompositionRows"/> and returns it. There are 3 lists because we
        /// cannot use one list with union logic because of duplicate materials entries.
        /// <br/>
        /// The three lists are:
        /// <br/>
        /// 1. A list containing possible translated enum keys - <see cref="BatchProcessingRecipeChangeCompositionPerMaterialRow"/>.
        /// <br/>
        /// 2. A list containing batch processing row details and translated enum keys - <see cref="BatchProcessingRecipeChangeCompositionPerRecipeRow"/>.
        /// <br/>
        /// 3. A list containing batch processing row details identified by recipe and also it contains translated enum keys - <see cref="BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow"/>.
        /// <br/>
        /// - For every recipe loop through every material and create a row to all three lists. For every recipe only 1 material can be modified.
        /// <br/>
        /// - If the material exists in composition, take the material constraint then set visual values. This should always exist in existing recipes because you
        /// can only replace materials in a recipe that has that material in the composition.
        /// <br/>
        /// - All replace possibilities:
        /// <br/>
        /// <br/>
        /// 2 States -> Target not valid - meaning remove source material from composition.
        /// <br/>
        /// If target material exists then update existing target material with summed source and target amounts.
        /// <br/>
        /// Otherwise set source material constraint to target material constraint that is passed down as a parameter.
        /// <br/>
        /// 
        /// - States:
        /// SourceExists - Yes / No , TargetExists - Yes / No , TargetIsNotValid
        /// <br/>
        /// <br/>
        /// 
        /// SourceExists and TargetExists -  Update the existing target material composition value with source - > sum source with target value.
        /// 
        /// <br/>
        /// 
        /// SourceExisits and !TargetExists and TargetIsValid -> Update source material constraint to target so the source composition value is constraint now.
        /// <br/>
        /// 
        /// !SourceExists and TargetExists and TargetIsValid -> Update target material constraint and composition value to source.
        ///
        /// <br/>
        /// 
        /// !SourceExists and !TargetExists and TargetIsValid -> Invalid since we cannot create with this functionality new composition values or constraints.
        /// <br/>
        /// 
        /// Target is not valid regardless of rest of the states: Remove the source constraint and composition from recipe.
        /// <br/>
        /// </summary>
        /// <param name="materialsTypedIdsByRecipeId">A dictionary containing key recipe id and values a list of objects representing a material replacement.</param>
        /// <param name="materialConstraintsByRecipeId">A dictionary containing key recipe id and values the recipes material constraints.</param>
        /// <param name="recipes">All recipes that are selected.</param>
        /// <param name="formulaTranslatedEnumHelper">A helper for providing the correct unit and dimension in regards to composition values.</param>
        /// <param name="formulaTranslatedInPercentEnumHelper">A helper for providing the always in percent composition value types.</param>
        /// <param name="businessServices">The <see cref="BestmixSharedBusinessServices"/>.</param>
        /// <param name="actionName">The name of the action that is used with this builder.</param>
        /// <param name="useRecipeVersions">RecipeVersion management setting.</param>
        /// <param name="sharedStateCompositionRows"> Composition rows of the Materials to be added to Recipes because <ReplaceMaterialChanges.TargetMaterialTypedId > </param>
        public static BatchProcessingRecipeChangeCompositionRows BuildMaterialRows(
            Dictionary<int, List<ReplaceMaterialChanges>> materialsTypedIdsByRecipeId,
            Dictionary<int, MaterialConstraintCollection> materialConstraintsByRecipeId,
            List<Recipe> recipes,
            FormulaTranslatedEnumHelper formulaTranslatedEnumHelper,
            FormulaTranslatedEnumHelper formulaTranslatedInPercentEnumHelper,
            BestmixSharedBusinessServices businessServices,
            string actionName,
            bool useRecipeVersions,
            NorrorelObservableCollection<BatchProcessingChangeCompositionMaterialRow> sharedStateCompositionRows)
        {
            List<BatchProcessingRecipeChangeCompositionPerMaterialRow> redundentDataByRecipeAndMaterial = new();
            List<BatchProcessingRecipeChangeCompositionPerRecipeRow> redundentDataByRecipe = new();
            List<BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow> redundantDataByRecipeAndMaterial = new();
            // ToDictionary throws when two shared rows share the same ReplaceWithMaterialTypedId,
            // so each target material may appear there at most once.
            var addMaterialsByTypedId = sharedStateCompositionRows.ToDictionary((r) => { return r.ReplaceWithMaterialTypedId; });
            foreach (var recipe in recipes)
            {
                // Only the "replace as part, floater adjusted" action can forbid adjustment. It
                // does so only when the recipe has no floater constraint, which turns every row of
                // that recipe into NoAction.
                var forbidAdjustmentsInFloater = actionName == BestmixBatchProcessingReplaceMaterialsActions.ReplaceAsPartFloaterMaterialIsAdjusted.Name && recipe.MaterialConstraints.All(x => !x.IsFloater);
                // Both dictionaries are indexed directly. They must hold an entry for every recipe
                // passed in, or a KeyNotFoundException is thrown.
                var materialConstraintCollection = materialConstraintsByRecipeId[recipe.Id];
                foreach (var materialTypedId in materialsTypedIdsByRecipeId[recipe.Id])
                {
                    // Every invalid target is handled the same way, whether or not the target
                    // material is present in the recipe.
                    var recipeHasTargetMaterial = materialTypedId.IsTargetValid; // targetMaterialId exists or not doesn't matter, since all invalid rows are treated equal
                    var targetMaterialConstraint = materialConstraintCollection.Find(materialTypedId.TargetMaterialTypedId, false);
                    var sourceMaterialCompositionValue = recipe.Composition.Find(materialTypedId.SourceMaterialTypedId, false);
                    // The target's own composition value is preferred; otherwise the source's is
                    // used. A clone is taken so the preview edits leave the recipe unchanged. The
                    // result is null when neither material has a composition value.
                    var targetMaterialCompositionValue = recipe.Composition.Find(materialTypedId.TargetMaterialTypedId, false)?.Clone() ??
                                                         sourceMaterialCompositionValue?.Clone();

                    // here we check if we do AddMaterials for setting composition for a target material on a recipe
                    if (targetMaterialCompositionValue != null && recipeHasTargetMaterial && BestmixBatchProcessingReplaceMaterialsActions.IsReplaceOnTopOrReplaceAsPart(actionName) && addMaterialsByTypedId.TryGetValue(materialTypedId.TargetMaterialTypedId, out var replacementComposition)){
                        // Only reached when a replacement row exists for the target, the target is
                        // valid, the action is replace on top or replace as part, and either the
                        // target or the source has a composition value. The value was cloned
                        // above, so these writes never touch the recipe's own composition.
                        if(replacementComposition.CompositionValue.VisualAmountPercentage != null){ // % as from here everything should be updated as % for clean data
                            // A new target takes the replacement percentage as it is; an existing
                            // target adds it, with a missing side counted as 0. Example: existing
                            // 2 % plus replacement 3 % gives 5 %. The other amount kinds are
                            // cleared so that only the percentage remains set.
                            targetMaterialCompositionValue.VisualAmountPercentage = (!materialTypedId.TargetExists ? replacementComposition.CompositionValue.VisualAmountPercentage : (targetMaterialCompositionValue.VisualAmountPercentage ?? 0) + (replacementComposition.CompositionValue.VisualAmountPercentage ?? 0) );
                            targetMaterialCompositionValue.VisualAmountAbsolute = null;
                            targetMaterialCompositionValue.VisualQuantity = null;
                            targetMaterialCompositionValue.QuantityUnitId = null;
                        }else if( replacementComposition.CompositionValue.VisualAmountAbsolute == null && materialTypedId.TargetExists ){ // the target material has a composition in % required to set absolute
                            // This branch adds the source's own percentage to the target's, not
                            // the replacement's. It keeps the target in percent when the
                            // replacement gives no percentage and no absolute amount.
                            targetMaterialCompositionValue.VisualAmountPercentage = (sourceMaterialCompositionValue?.VisualAmountPercentage ?? 0) + (targetMaterialCompositionValue.VisualAmountPercentage ?? 0);
                        }

                        // This check runs after the percentage block. So when the replacement
                        // carries both a percentage and an absolute amount, the absolute amount
                        // wins and the percentage just set is cleared.
                        if(replacementComposition.CompositionValue.VisualAmountAbsolute != null){ // absolute as from here everything should be updated as absolute for clean data
                            targetMaterialCompositionValue.VisualAmountAbsolute = (!materialTypedId.TargetExists ? replacementComposition.CompositionValue.VisualAmountAbsolute : (targetMaterialCompositionValue.VisualAmountAbsolute ?? 0) + (replacementComposition.CompositionValue.VisualAmountAbsolute ?? 0) );
                            targetMaterialCompositionValue.VisualAmountPercentage = null;
                            targetMaterialCompositionValue.VisualQuantity = null;
                            targetMaterialCompositionValue.QuantityUnitId = null;
                        }else if( replacementComposition.CompositionValue.VisualAmountPercentage == null && materialTypedId.TargetExists ){ // the target material has a composition in absolute required to set %
                            // This adds the source's absolute amount to the target's, with missing
                            // values counted as 0. Example: source 4 plus target 6 gives 10.
                            targetMaterialCompositionValue.VisualAmountAbsolute = (sourceMaterialCompositionValue?.VisualAmountAbsolute ?? 0) + (targetMaterialCompositionValue.VisualAmountAbsolute ?? 0);
                        }

                        // A unit given by the replacement overrides whichever amount the blocks
                        // above set. The quantity itself is not cleared here.
                        if(replacementComposition.CompositionValue.QuantityUnitId != null){
                            targetMaterialCompositionValue.QuantityUnitId = replacementComposition.CompositionValue.QuantityUnitId;
                            targetMaterialCompositionValue.VisualAmountAbsolute = null;
                            targetMaterialCompositionValue.VisualAmountPercentage = null;
                        }

                        // A quantity given by the replacement also clears both amounts. It runs
                        // last, so it overrides everything set above.
                        if( replacementComposition.CompositionValue.VisualQuantity != null){
                            targetMaterialCompositionValue.VisualQuantity = replacementComposition.CompositionValue.VisualQuantity;
                            targetMaterialCompositionValue.VisualAmountAbsolute = null;
                            targetMaterialCompositionValue.VisualAmountPercentage = null;
                        }
                    }

                    // Rows are built only for targets that already have a constraint in the
                    // recipe. A replacement whose target has no constraint produces no row in any
                    // of the three lists.
                    if (targetMaterialConstraint != null)
                    {
                        // An invalid target or a forbidden floater adjustment yields NoAction.
                        // Every other case yields Replace.
                        var changeCompositionResult = !recipeHasTargetMaterial || forbidAdjustmentsInFloater ? BestmixChangeCompositionResult.NoAction.Name : BestmixChangeCompositionResult.Replace.Name;
                        var constraintTypesFilterValue = GetConstraintTypesFilterValue(recipe, targetMaterialConstraint.IsEnzyme, businessServices);
                        // Percentual recipes use the regular helper's token. All other recipes use
                        // the always-in-percent helper's token.
                        var translatedEnumKey = recipe.IsPercentual ? formulaTranslatedEnumHelper.Token : formulaTranslatedInPercentEnumHelper.Token;
                        var filteredTranslatedFormulaMaterialConstraintTypes = FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedFormulaMaterialConstraintTypes(translatedEnumKey).OrderBy(x => x.DisplaySequence).ToList();
                        // Constraint values are zeroed or disabled when the target is invalid or
                        // the action is neither replace on top nor replace as part.
                        var setOrDisableConstraintValuesToZero = !recipeHasTargetMaterial || !BestmixBatchProcessingReplaceMaterialsActions.IsReplaceOnTopOrReplaceAsPart(actionName);
                        var recipeByMaterialSelection = new BatchProcessingRecipeChangeCompositionPerRecipeRow(recipe.Id, recipe.CalculateMaterialsQuantity, materialTypedId.TargetMaterialTypedId, targetMaterialConstraint, targetMaterialCompositionValue, translatedEnumKey, changeCompositionResult, constraintTypesFilterValue, filteredTranslatedFormulaMaterialConstraintTypes, setOrDisableConstraintValuesToZero, !recipeHasTargetMaterial);
                        var recipeByMaterialSelectionNotDependantOnMaterial = new BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow(recipe.Id, recipe.CalculateMaterialsQuantity, materialTypedId.TargetMaterialTypedId, targetMaterialConstraint, targetMaterialCompositionValue, translatedEnumKey, changeCompositionResult, constraintTypesFilterValue, filteredTranslatedFormulaMaterialConstraintTypes, setOrDisableConstraintValuesToZero, useRecipeVersions, !recipeHasTargetMaterial) { RecipeVersionDisplayValue = recipe.VersionDisplayValue };
                        // This row copies its visual values from the per-recipe row, so it has to
                        // be built after that row.
                        var dependentOnMaterial = new BatchProcessingRecipeChangeCompositionPerMaterialRow
                        {
                            MaterialId = materialTypedId.TargetMaterialTypedId.Id,
                            MaterialTypeName = materialTypedId.TargetMaterialTypedId.DomainTypeName,
                            FormulaId = recipe.Id,
                            ConstraintTypeName = recipeByMaterialSelection.ConstraintTypeName,
                            Use = recipeByMaterialSelection.Use,
                            VisualMinimum = recipeByMaterialSelection.VisualMinimum,
                            VisualMaximum = recipeByMaterialSelection.VisualMaximum,
                            VisualLowerLimit = recipeByMaterialSelection.VisualLowerLimit,
                            VisualUpperLimit = recipeByMaterialSelection.VisualUpperLimit,
                            MinMaxCommandId = recipeByMaterialSelection.MinMaxCommandId,
                            LimitsCommandId = recipeByMaterialSelection.LimitsCommandId,
                            IsMinMaxFrameworkValueOverwritten = recipeByMaterialSelection.IsMinMaxFrameworkValueOverwritten,
                            IsLimitsFrameworkValueOverwritten = recipeByMaterialSelection.IsLimitsFrameworkValueOverwritten,
                            VisualAmountAbsolute = recipeByMaterialSelection.VisualAmountAbsolute,
                            VisualAmountPercentage = recipeByMaterialSelection.VisualAmountPercentage,
                            QuantityUnitId = recipeByMaterialSelection.QuantityUnitId,
                            VisualQuantity = recipeByMaterialSelection.VisualQuantity,
                            IsQuantityCheckedInTemplate = recipeByMaterialSelection.IsQuantityCheckedInTemplate,
                            IsReadOnlyComposition = recipeByMaterialSelection.IsReadOnlyComposition,
                            TranslatedEnumKey = recipeByMaterialSelection.TranslatedEnumKey,
                            PossibleConstraintTypesFilterValue = constraintTypesFilterValue,
                            ChangeCompositionResultName = changeCompositionResult,
                            ConstraintTypes = recipeByMaterialSelection.ConstraintTypes,
                            IsTargetNotValid = !recipeHasTargetMaterial,
                            RecipeVersion = recipe.Version
                        };

                        // Each of the three lists receives exactly one row per recipe and
                        // replacement pair that passes the constraint check, so the lists stay the
                        // same length.
                        redundentDataByRecipe.Add(recipeByMaterialSelection);
                        redundantDataByRecipeAndMaterial.Add(recipeByMaterialSelectionNotDependantOnMaterial);
                        redundentDataByRecipeAndMaterial.Add(dependentOnMaterial);
                    }
                }
            }

            return new BatchProcessingRecipeChangeCompositionRows(redundentDataByRecipeAndMaterial, redundentDataByRecipe, redundantDataByRecipeAndMaterial);
        }

        /// <summary>
        /// Builds the token that filters which constraint types can be chosen for the row.
        /// </summary>
        private static string GetConstraintTypesFilterValue(Recipe recipe, bool isEnzyme, BestmixSharedBusinessServices services)
        {
            // Application settings are created again on every call, that is, once per row.
            var applicationSettings = new ApplicationSettings(services.Context);
            var referenceIsSet = recipe.ReferenceNutrientId.HasValue && recipe.ReferenceNutrientValue.HasValue;
            var hasAbsoluteComposition = recipe.HasAbsoluteComposition;
            var nutrientBalanceVisible = referenceIsSet; // additionally: nutrient balance computed outbalance visible
            var nutrientOutbalanceVisible = referenceIsSet;  // additionally: nutrient balance computed outbalance visible
            const bool isLimitsByNutrientsEnabled = false; // limits by nutrients solver is disabled we will not be taking this into account in phase1
            // An evaporation factor that differs from 1 by more than 0.00001 counts as set.
            // Example: 1.000005 counts as not set, while 1.0001 counts as set.
            bool materialsConstraintIsEvaporation = Math.Abs(recipe.EvaporationFactor - 1.0) > 0.00001;
            // This uses the same evaporation test as above, so stickers are on exactly when
            // evaporation is on.
            bool materialsConstraintIsStickers = Math.Abs(recipe.EvaporationFactor - 1.0) > 0.00001;
            // The audit trail field is enabled only when a reference external constraint id is
            // configured.
            bool materialsConstraintIsAuditTrailFieldEnabled = applicationSettings.ReferenceExternalConstraintId != null;

            const bool materialsConstraintIsAbsolute = true;
            return FormulaMaterialConstraintHelper.GenerateToken(materialsConstraintIsAbsolute, hasAbsoluteComposition, nutrientBalanceVisible, nutrientOutbalanceVisible, isEnzyme, isLimitsByNutrientsEnabled, materialsConstraintIsEvaporation, materialsConstraintIsStickers, materialsConstraintIsAuditTrailFieldEnabled);
        }
    }
}
