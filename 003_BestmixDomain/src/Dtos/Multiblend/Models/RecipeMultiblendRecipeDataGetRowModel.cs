/*
 * Flat read row for one multiblend recipe: ids for dimension, template, site, customer, animal
 * type, folder and active product, separate modified times for formula and dimension, and every
 * composition, analysis, constraint and settings block as a raw JSON string.
 */
using System;

namespace Bestmix.Domain.Dtos.Multiblend.Models
{
    public sealed class RecipeMultiblendRecipeDataGetRowModel
    {
        public int Id { get; set; }
        /// <summary>
        /// Nullable, so a recipe with no dimension comes back as null and not 0.
        /// </summary>
        public int? RecipeDimensionId { get; set; }
        public int TemplateId { get; set; }
        public int SiteId { get; set; }
        public int CustomerId { get; set; }
        public int AnimalTypeId { get; set; }
        public int FolderId { get; set; }
        public bool IsMainRecipe { get; set; }
        public int? ActiveProductProductMasterId { get; set; }
        /// <summary>
        /// Two timestamps are kept because formula and dimension are tracked separately; a change
        /// to one does not move the other.
        /// </summary>
        public DateTime FormulaModifiedOn { get; set; }
        public DateTime DimensionModifiedOn { get; set; }
        public string CompositionJson { get; set; }
        public string AnalysisValuesJson { get; set; }
        public string ParameterValuesJson { get; set; }
        public string MaterialConstraintsJson { get; set; }
        public string NutrientConstraintsJson { get; set; }
        public string ConcentrateRatioConstraintsJson { get; set; }
        public string MainMaterialConstraintsJson { get; set; }
        public string UsedMainMaterialConstraintsJson { get; set; }
        public string ConsolidatedMaterialConstraintsJson { get; set; }
        public string MaterialInfosJson { get; set; }
        public string MaterialExternalConstraintsJson { get; set; }
        public string MaterialInternalConstraintsJson { get; set; }
        public string MaterialCostConstraintsJson { get; set; }
        public string NutrientCostConstraintsJson { get; set; }
        public string ListIngredientsSettingsJson { get; set; }
        public string RecipeDeclarationSettingsJson { get; set; }
        /// <summary>
        /// Floater id and type name come as a pair; the id is nullable, so its absence is null.
        /// </summary>
        public int? FloaterId { get; set; }
        public string FloaterTypeName { get; set; }
        /// <summary>
        /// Nullable here, whereas the save row holds a plain double, so null must be turned into a
        /// number before a save row is filled.
        /// </summary>
        public double? EvaporationFactor { get; set; }
        /// <summary>
        /// A nullable bool has three states, so null (not set) is distinct from false.
        /// </summary>
        public bool? SwingUseConstraints { get; set; }

        public RecipeMultiblendRecipeDataGetRowModel()
        {

        }
    }
}
