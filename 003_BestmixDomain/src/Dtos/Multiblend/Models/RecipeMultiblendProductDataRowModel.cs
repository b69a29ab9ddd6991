/*
 * Flat row for one product: ids for the product master and recipe, active and manual-analysis
 * flags, the formula's modified time, and composition, analysis and external constraints as raw
 * JSON.
 */
using System;

namespace Bestmix.Domain.Dtos.Multiblend.Models
{
    public class RecipeMultiblendProductDataRowModel
    {
        public RecipeMultiblendProductDataRowModel()
        {
        }

        public int Id { get; set; }
        public int ProductMasterId { get; set; }
        public bool IsActiveProduct { get; set; }
        public bool AllowManualAnalysis { get; set; }
        public int RecipeId { get; set; }
        public DateTime FormulaModifiedOn { get; set; }
        public string CompositionJson { get; set; }
        public string AnalysisValuesJson { get; set; }
        public string MaterialExternalConstraintsJson { get; set; }
    }
}
