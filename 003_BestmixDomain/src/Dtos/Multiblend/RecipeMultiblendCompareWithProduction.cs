/*
 * Tracks what must be recomputed when comparing multiblend results with production: product
 * consumption, product prices and the linked-product analysis. Each reset method marks or clears
 * one of these parts.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;
using Bestmix.Domain.Dtos.Multiblend.CompareAnalysis;
using System.Linq;

namespace Bestmix.Domain.Dtos.Multiblend
{
    public class RecipeMultiblendCompareWithProduction
    {
        public RecipeMultiblendCompareWithProduction()
        {
            // Both flags start true, so the first use recalculates consumption and prices.
            RecalculateProductConsumption = true;
            RecalculateProductPrices = true;
            // Visual consumption is keyed first by one int, then by another, giving a nullable
            // value.
            this.VisualProductConsumptionByRecipeIdByProductNodeId = new Dictionary<int, Dictionary<int, double?>>();
            this.CompareAnalysisData = new RecipeMultiblendCompareAnalysisData();
        }

        public bool RecalculateProductConsumption { get; set; }
        public bool RecalculateProductPrices { get; set; }

        public Dictionary<int, Dictionary<int, double?>> VisualProductConsumptionByRecipeIdByProductNodeId { get; }
        public RecipeMultiblendCompareAnalysisData CompareAnalysisData { get; set; }

        public void ResetProductConsumption()
        {
            this.RecalculateProductConsumption = true;
            // Consumption recalculation both sets the flag and drops the cached visual values.
            this.VisualProductConsumptionByRecipeIdByProductNodeId.Clear();
        }

        public void ResetProductPrices() => this.RecalculateProductPrices = true;

        public void ResetProductAnalysis()
        {
            // A new object replaces the old one rather than clearing it, so any reference held
            // elsewhere keeps the old analysis.
            this.CompareAnalysisData = new RecipeMultiblendCompareAnalysisData();
        }

        public void ResetSupplyValues()
        {
            // Only lists where at least one entry has SupplyFromEquation set are visited, but
            // every entry in such a list is reset. ToList takes the lists before any entry
            // changes.
            foreach(var analysisValue in this.CompareAnalysisData.LinkedProductRecalculatedAnalysis.AnalysisValuesByMainFormulaTypedId.Select(x => x.Value).Where(x=>x.Any(y=>y.SupplyFromEquation)).ToList())
            {
                for (var i = 0; i < analysisValue.Count; i++)
                {
                    var compareFormulaAnalysis = analysisValue[i];
                    compareFormulaAnalysis.SupplyValue = null;
                    compareFormulaAnalysis.SupplyFromEquation = false;
                    // Writing the element back leaves the list holding the changed value, whether
                    // its type is a class or a struct.
                    analysisValue[i] = compareFormulaAnalysis;
                }
            }
        }
    }
}
