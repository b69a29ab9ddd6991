/*
 * Copies a recipe's editable constraint data onto formula data, then sets production and
 * availability values on each of the formula's material constraints. Plain constraint lists are
 * replaced wholesale from the recipe. Swing constraints and swing deviations go through
 * RecipeMultiblendSwingHelper.CopySwingCollection, which gets a factory for an empty collection.
 * Deviations are kept per recipe id on the dimension data. Production values come from a
 * FormulaDataCalculateProductionPropertiesHelper, and two settings readers decide whether the
 * rounding factor and threshold are applied; both throw for ration models.
 */
using Norrorel.Framework.Core;
using Bestmix.Business.Calculation;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.Blobs.Swing.Deviations;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.CompareAnalysis;
using Bestmix.Domain.Dtos.Multiblend.Nodes;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Bestmix.Business.Helpers.Multiblend
{
    public sealed partial class FormulaDataHelper
    {
       

        /// <summary>
        /// Each target list is cleared before the recipe's entries are added, so the formula ends
        /// up holding only the recipe's entries. Running the merge twice gives the same lists
        /// rather than duplicates. The two cost lists are filled from the recipe's ConstraintValues
        /// properties.
        /// </summary>
        public static void MergeEditableRecipeConstraintsIntoFormulaData(Recipe recipe, FormulaData formulaData)
        {
            formulaData.MaterialInfos.Clear();
            formulaData.MaterialInfos.AddRange(recipe.MaterialInfos);

            formulaData.MaterialConstraints.Clear();
            formulaData.MaterialConstraints.AddRange(recipe.MaterialConstraints);

            formulaData.NutrientConstraints.Clear();
            formulaData.NutrientConstraints.AddRange(recipe.NutrientConstraints);

            formulaData.MainMaterialConstraints.Clear();
            formulaData.MainMaterialConstraints.AddRange(recipe.MainMaterialConstraints);

            formulaData.ConsolidatedMaterialConstraints.Clear();
            formulaData.ConsolidatedMaterialConstraints.AddRange(recipe.ConsolidatedMaterialConstraints);

            formulaData.ExternalMaterialConstraints.Clear();
            formulaData.ExternalMaterialConstraints.AddRange(recipe.ExternalMaterialConstraints);

            formulaData.InternalMaterialConstraints.Clear();
            formulaData.InternalMaterialConstraints.AddRange(recipe.InternalMaterialConstraints);

            formulaData.MaterialCostConstraints.Clear();
            formulaData.MaterialCostConstraints.AddRange(recipe.MaterialCostConstraintValues);

            formulaData.NutrientCostConstraints.Clear();
            formulaData.NutrientCostConstraints.AddRange(recipe.NutrientCostConstraintValues);

            formulaData.ConcentrateRatioConstraints.Clear();
            formulaData.ConcentrateRatioConstraints.AddRange(recipe.ConcentrateRatioConstraints);
        }

        /// <summary>
        /// A recipe with null SwingConstraints leaves the formula's swing constraints exactly as
        /// they were.
        /// </summary>
        private static void MergeEditableRecipeSwingConstraintsIntoFormulaData(Recipe recipe, FormulaData formulaData)
        {
            if (recipe.SwingConstraints == null)
                return;

            // The container must exist before its collections are read and assigned below.
            formulaData.SwingConstraints ??= new SwingConstraints();

            // The helper's return value is assigned back, so the formula may end up holding a
            // different collection object than before the call.
            formulaData.SwingConstraints.MaterialConstraints =
                RecipeMultiblendSwingHelper.CopySwingCollection(
                    recipe.SwingConstraints.MaterialConstraints,
                    formulaData.SwingConstraints.MaterialConstraints,
                    () => new List<SwingMaterialConstraint>());

            formulaData.SwingConstraints.NutrientConstraints =
                RecipeMultiblendSwingHelper.CopySwingCollection(
                    recipe.SwingConstraints.NutrientConstraints,
                    formulaData.SwingConstraints.NutrientConstraints,
                    () => new List<SwingNutrientConstraint>());

            formulaData.SwingConstraints.ExternalMaterialConstraints =
                RecipeMultiblendSwingHelper.CopySwingCollection(
                    recipe.SwingConstraints.ExternalMaterialConstraints,
                    formulaData.SwingConstraints.ExternalMaterialConstraints,
                    () => new List<SwingExternalMaterialConstraint>());
        }

        /// <summary>
        /// Returns early only when all three deviation collections are null. If any one is set, all
        /// three go through CopySwingCollection, including the null ones.
        /// </summary>
        private static void MergeEditableRecipeSwingIntoFormulaData(Recipe recipe, RecipeMultiblendDimensionData dimensionData)
        {
            if (recipe.SwingMaterialDeviations == null &&
                recipe.SwingNutrientDeviations == null &&
                recipe.SwingExternalMaterialDeviations == null)
                return;



            // GetOrAdd reuses an existing entry for this recipe id, so repeated merges for the
            // same recipe update one SwingDeviations object instead of adding another.
            var swingDeviations =
                dimensionData.DimensionFormulaRelatedData.SwingDeviationsByRecipeId.
                    GetOrAdd(recipe.Id, _ => new SwingDeviations());

            swingDeviations.MaterialDeviations =
                RecipeMultiblendSwingHelper.CopySwingCollection(
                    recipe.SwingMaterialDeviations,
                    swingDeviations.MaterialDeviations,
                    () => new SwingMaterialDeviationCollection());

            swingDeviations.NutrientDeviations =
                RecipeMultiblendSwingHelper.CopySwingCollection(
                    recipe.SwingNutrientDeviations,
                    swingDeviations.NutrientDeviations,
                    () => new SwingNutrientDeviationCollection());

            swingDeviations.ExternalMaterialDeviations =
                RecipeMultiblendSwingHelper.CopySwingCollection(
                    recipe.SwingExternalMaterialDeviations,
                    swingDeviations.ExternalMaterialDeviations,
                    () => new SwingExternalMaterialDeviationCollection());
        }

        /// <summary>
        /// Each material constraint is updated in place. Every lookup passes the constraint's type
        /// name, id and concentrate flag, with false as the last argument.
        /// </summary>
        private static void ApplyProductionPropertiesToInteger(
            FormulaData formula,
            bool useRoundingFactorAsStepValue,
            bool useThresholdAsProductionMinimum,
            FormulaDataCalculateProductionPropertiesHelper formulaDataCalculateProductionPropertiesHelper)
        {
            foreach (var materialConstraint in formula.MaterialConstraints)
            {
                if (useRoundingFactorAsStepValue)
                {
                    var roundingFactor = formulaDataCalculateProductionPropertiesHelper.GetRoundingFactor(
                        materialConstraint.MaterialTypeName,
                        materialConstraint.Id,
                        materialConstraint.IsConcentrate,
                        false);

                    // The rounding factor is converted to a number before it is used as the step.
                    // When the setting is off, the existing StepValue is kept.
                    materialConstraint.StepValue = RoundingFactorConverter.GetRoundingNumericValue(roundingFactor);
                }

                if (useThresholdAsProductionMinimum)
                {
                    // When the setting is on, this overwrites any ProductionMinimum already on the
                    // constraint.
                    materialConstraint.ProductionMinimum = formulaDataCalculateProductionPropertiesHelper.GetThreshold(
                        materialConstraint.MaterialTypeName,
                        materialConstraint.Id,
                        materialConstraint.IsConcentrate,
                        false);
                }

                // Capacity is filled only when the constraint has none. A capacity already set is
                // kept, and its CapacityFromProductionParameters flag is left untouched.
                if (!materialConstraint.Capacity.HasValue)
                {
                    materialConstraint.Capacity = formulaDataCalculateProductionPropertiesHelper.GetCapacity(
                        materialConstraint.MaterialTypeName,
                        materialConstraint.Id,
                        materialConstraint.IsConcentrate,
                        false);

                    // The flag records whether the lookup actually produced a value. If the lookup
                    // returns null, the flag is false and capacity stays empty.
                    materialConstraint.CapacityFromProductionParameters = materialConstraint.Capacity.HasValue;
                }
            }
        }

        /// <summary>
        /// Sets availability values on every material constraint in the formula.
        /// </summary>
        private static void ApplyAvailabilityForMaterials(
            FormulaData formula,
            bool availabilityEnabled,
            bool generalSubRecipesUnavailable,
            FormulaDataCalculateProductionPropertiesHelper formulaDataCalculateProductionPropertiesHelper)
        {
            foreach (var materialConstraint in formula.MaterialConstraints)
            {
                materialConstraint.AvailabilityEnabled = availabilityEnabled;

                // The flag is written only when the option is on; otherwise any earlier value
                // stays. For example, a Recipe or ListRecipe material whose HasCustomer is false
                // is marked unavailable. A material of any other type is set to false.
                if (generalSubRecipesUnavailable)
                {
                    materialConstraint.UnavailableBecauseGeneralSubRecipeInCustomerRecipe = materialConstraint.Material switch
                    {
                        Recipe recipe => !recipe.HasCustomer,
                        ListRecipe recipe => !recipe.HasCustomer,
                        _ => false
                    };
                }

                // Site availability is looked up for every constraint, whatever the two flags are.
                materialConstraint.AvailableForSite = formulaDataCalculateProductionPropertiesHelper.IsAvailable(
                    materialConstraint.MaterialTypeName,
                    materialConstraint.Id);
            }
        }

        /// <summary>
        /// Ration models throw before the setting is read, so callers must not pass a ration
        /// formula here.
        /// </summary>
        private bool UseRoundingFactorAsStepValue(FormulaData formula)
        {
            if (formula.Model.TypedId.IsRation())
            {
                throw new NotImplementedException("BestmixDomainType Ration");
            }
            return _businessServices.ApplicationSettings.RecipeUseRoundingFactorAsStepValue;
        }

        /// <summary>
        /// Same ration check as the step-value setting, then returns the recipe threshold setting.
        /// </summary>
        private bool UseThresholdAsProductionMinimum(FormulaData formula)
        {
            if (formula.Model.TypedId.IsRation())
            {
                throw new NotImplementedException("BestmixDomainType Ration");
            }

            return _businessServices.ApplicationSettings.RecipeUseThresholdAsProductionMinimum;
        }
    }
}
