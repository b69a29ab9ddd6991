/*
 * Flat row for one ingredient: analysis, parameter, declaration and enzyme data as raw JSON
 * strings, dry matter and evaporation settings, and optional customer-specific analysis, dry
 * matter and description.
 */
using System;

namespace Bestmix.Domain.Dtos.Multiblend.Models
{
    public class RecipeMultiblendIngredientRowModel
    {
        public RecipeMultiblendIngredientRowModel()
        {
        }

        public int Id { get; set; }
        public DateTime ModifiedOn { get; set; }
        public string AnalysisValuesJson { get; set; }
        public string ParameterValuesJson { get; set; }

        public double? DryMatterValue { get; set; }

        public bool Evaporate { get; set; }
        public double? RehydrationFactorNA { get; set; }
        public string DeclarationJson { get; set; }
        public string EnzymeModelsJson { get; set; }
        public string EnzymeInclusionRateNutritionalRaiseJson { get; set; }

        // Customer related properties:
        public int? CustomerId { get; set; }
        public string CustomerAnalysisValuesJson { get; set; }
        public double? CustomerDryMatterValue { get; set; }
        public string CustomerDescription { get; set; }
    }
}
