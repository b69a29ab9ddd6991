/*
 * Works out, for each composition value of a formula and its sub-recipes, the share in percent
 * that it makes up of the evaporated end product, and stores it in
 * VisualAmountPercentageEvaporatedMain. CalculatePercentEvaporated first calls the recursive Unmix
 * to flatten the recipe tree into MaterialData leaves, multiplying evaporation factors down each
 * sub-recipe chain. It then sums the weights, takes the evaporated weight from water ingredients
 * first, and scales the remaining evaporating materials by their moisture.
 * ConsolidatePercentEvaporated then adds the leaf percentages back up into the sub-recipe rows.
 * MaterialData keeps the formula's own CompositionValue objects, so every result is written onto
 * the formula.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Business.Helpers.Formulas;

public static class PercentEvaporatedHelper
{
    /// <summary>
    /// Starts the flattening with factor 1 at the main formula, so top-level ingredients keep their
    /// absolute amount as ingoing weight.
    /// </summary>
    private static List<MaterialData> Unmix(Formula mainFormula)
    {
        var materialDatas = new List<MaterialData>();
        Unmix(mainFormula, mainFormula, 1, materialDatas);
        return materialDatas;
    }

    private static void Unmix(Formula mainFormula, Formula formula, double evaporationFactor, List<MaterialData> materialDatas)
    {
        // A level evaporates only when its method name is one of these five. Any other name leaves
        // Evaporate false for the ingredients directly at this level, whatever their parent or
        // child levels use.
        var isEvaporated =
            formula.EvaporationMethodName == BestmixFormulaEvaporationMethod.MainRecipeEvaporation.Name
            || formula.EvaporationMethodName == BestmixFormulaEvaporationMethod.MainRecipeEvaporationAndEvaporation.Name
            || formula.EvaporationMethodName == BestmixFormulaEvaporationMethod.MainRecipeEvaporationAndEvaporationTill.Name
            || formula.EvaporationMethodName == BestmixFormulaEvaporationMethod.Evaporation.Name
            || formula.EvaporationMethodName == BestmixFormulaEvaporationMethod.EvaporationTill.Name;
        foreach (var compositionValue in formula.Composition)
        {
            if (compositionValue.IsRecipeBase)
            {
                // Sub-formulas are always resolved through the main formula, and the factors
                // multiply down the chain: a sub-recipe with factor 1.2 holding one with 1.25
                // gives that inner one's leaves a factor of 1.5.
                var childFormula = mainFormula.GetSubFormula(compositionValue.MaterialTypedId);
                Unmix(mainFormula, childFormula, evaporationFactor * childFormula.EvaporationFactor, materialDatas);
            }
            else
            {
                // When the cache or its dictionary is missing, or the id is not found, ingredient
                // is null and the defaults below treat the material as evaporating but not as
                // water.
                var ingredient = mainFormula.FormulaRelatedData.FormulaCache?.IngredientsById?.GetValueForKey(compositionValue.Id);
                // Water needs both the evaporate flag and the water flag. Evaporate needs the
                // level's method as well as the ingredient flag. Outgoing weight always uses the
                // main formula's factor, whatever the level.
                materialDatas.Add(new MaterialData(compositionValue, (ingredient?.Evaporate ?? true) && (ingredient?.Water ?? false), isEvaporated && (ingredient?.Evaporate ?? true), mainFormula.EvaporationFactor, evaporationFactor));
            }
        }
    }

    public static void CalculatePercentEvaporated(Formula mainFormula)
    {
        var materialDatas = Unmix(mainFormula);

        var totalIngoingWeight = 0.0;
        var totalOutgoingWeight = 0.0;
        var totalEvaporation = 0.0;
        var totalFreeWater = materialDatas.Sum(x => x.FreeWater);
        var totalEvaporationWeight = materialDatas.Sum(x => x.IngoingWeight - x.OutgoingWeight);

        foreach (var materialData in materialDatas)
        {
            totalIngoingWeight += materialData.IngoingWeight;
            totalOutgoingWeight += materialData.OutgoingWeight;
            if (materialData.IsWater)
            {
                if (totalFreeWater != 0)
                {
                    // Free water pays for the evaporation first. Each water material gives up a
                    // share of the total evaporated weight in proportion to its free water, capped
                    // at its remaining weight so it stops at zero. Example: free water 30 of 60 in
                    // total, with 40 evaporated, removes 20.
                    materialData.EvaporationFreeWater -= Math.Min(materialData.FreeWater / totalFreeWater * totalEvaporationWeight, materialData.EvaporationFreeWater);
                }
            }

            if (materialData.Evaporate)
            {
                // What is left to evaporate is the remaining weight times the moisture fraction.
                // Only evaporating materials add to this sum.
                var totalAmount = materialData.EvaporationFreeWater * materialData.Moisture;
                totalEvaporation += totalAmount;
            }
        }

        // The fraction of the remaining moisture that must still leave once free water has covered
        // its part. It is 0 when nothing can evaporate and is never negative. Example: evaporated
        // 40, free water 30, remaining moisture 50 gives 10 / 50 = 0.2.
        var evaporatedValue = totalEvaporation == 0 ? 0 : Math.Max(totalEvaporationWeight - totalFreeWater, 0) / totalEvaporation;
        // Percentages are relative to the weight after evaporation when any material evaporates,
        // and to the weight before it otherwise.
        var total = materialDatas.Any(x => x.Evaporate) ? totalOutgoingWeight : totalIngoingWeight;

        foreach (var materialData in materialDatas)
        {
            if (total == 0)
            {
                materialData.CompositionValue.VisualAmountPercentageEvaporatedMain = 0;
            }
            else
            {
                materialData.CompositionValue.VisualAmountPercentageEvaporatedMain = materialData.EvaporationFreeWater / total * 100;

                if (materialData.Evaporate)
                {
                    // An evaporating material keeps 1 − moisture × evaporatedValue of its share.
                    // For example, moisture 0.5 and value 0.2 keep 90%.
                    materialData.CompositionValue.VisualAmountPercentageEvaporatedMain *= 1 - materialData.Moisture * evaporatedValue;
                }
            }
        }
       
        // Runs only after every leaf has its percentage, so each sub-recipe row can receive the
        // sum of its children.
        ConsolidatePercentEvaporated(mainFormula, mainFormula);
    }

    /// <summary>
    /// Returns the sum of percentages at one level. Each sub-recipe row is first overwritten with
    /// the sum of its own children, and a null counts as 0. The main formula's own total is not
    /// stored.
    /// </summary>
    private static double ConsolidatePercentEvaporated(Formula mainFormula, Formula formula)
    {
        var result = 0.0;
        foreach (var compositionValue in formula.Composition)
        {
            if (compositionValue.IsRecipeBase)
            {
                var recipe = mainFormula.GetSubFormula(compositionValue.MaterialTypedId);
                compositionValue.VisualAmountPercentageEvaporatedMain = ConsolidatePercentEvaporated(mainFormula, recipe);
            }

            result += compositionValue.VisualAmountPercentageEvaporatedMain ?? 0;
        }

        return result;
    }

    /// <summary>
    /// One flattened ingredient whose weights are already scaled by the evaporation factors along
    /// its path.
    /// </summary>
    private class MaterialData
    {
        public CompositionValue CompositionValue { get; }

        /// <summary>
        ///     The original weight of the material in the formula before evaporation, corrected for evaporation factor of possible
        ///     lower level recipe.
        /// </summary>
        public double IngoingWeight { get; }

        /// <summary>
        ///     When the material is water, this is the total weight of free water that is in the material, that should count
        ///     towards the total weight of the formula before evaporation.
        /// </summary>
        public double FreeWater { get; }

        /// <summary>
        ///     The part of the weight that will count towards the total weight of the formula during evaporation.
        ///     Starts at <see cref="IngoingWeight" />.
        /// </summary>
        public double EvaporationFreeWater { get; set; }

        /// <summary>
        ///     The weight of the material in the formula after evaporation.
        /// </summary>
        public double OutgoingWeight { get; }

        /// <summary>
        ///     The part of the stuff that evaporates in this material.
        /// </summary>
        public double Moisture { get; }

        public bool IsWater { get; }

        public bool Evaporate { get; }

        public MaterialData(CompositionValue compositionValue, bool isWater, bool evaporate, double mainFormulaEvaporationFactor, double evaporationFactor)
        {
            IsWater = isWater;

            // Moisture is the part that is not dry matter: 88% dry matter gives 0.12, and a
            // missing value gives 1.
            Moisture = 1 - (compositionValue.VisualDMMaterial ?? 0.0) / 100.0;
            CompositionValue = compositionValue;

            var originalWeight = compositionValue.VisualAmountAbsoluteMain ?? 0.0;
            // Ingoing weight is the absolute amount times the factor built up along the path.
            // EvaporationFreeWater starts equal to it and is lowered later for water.
            IngoingWeight = EvaporationFreeWater = originalWeight * evaporationFactor;

            FreeWater = isWater ? IngoingWeight * Moisture : 0;

            OutgoingWeight = originalWeight / mainFormulaEvaporationFactor;

            // A material whose ingoing and outgoing weights differ by no more than 1e-6 is not
            // treated as evaporating, even at an evaporating level.
            Evaporate = evaporate && Math.Abs(IngoingWeight - OutgoingWeight) > 1e-6;
        }
    }
}
