/*
 * Flat audit record of one dimension of a saved recipe, keeping constraint, analysis, parameter
 * and settings data as JSON strings. It is keyed by recipe and dimension id, and EntityId reports
 * the recipe.
 */
namespace Bestmix.Domain.Dtos.AuditTrail.Events.SavedEvents.Recipe
{
    using Norrorel.Framework.Core;
    using Bestmix.Domain.NorrorelEnums;
    using Newtonsoft.Json;

    public class AuditEventRecipeDimensionSaved : AuditEventEntitySavedBase
    {
        public int RecipeId { get; set; }
        public int DimensionId { get; set; }
        public string MaterialConstraintsJson { get; set; }
        public string MainMaterialConstraintsJson { get; set; }
        public string ConsolidatedMaterialConstraintsJson { get; set; }
        public string MaterialExternalConstraintsJson { get; set; }
        public string AnalysisValuesJson { get; set; }
        public string NutrientConstraintsJson { get; set; }
        public string ParameterValuesJson { get; set; }
        public string SwingDeviationsJson { get; set; }
        public string RecipeDeclarationSettingsJson { get; set; }
        public string ListIngredientsSettingsJson { get; set; }

        // RecipeParameterSettings
        public bool? SwingUseConstraints { get; set; }

        public string CompositionJson { get; set; }
        public int? AnimalTypeId { get; set; }

        // Other
        public string DomainSubTypeName { get; set; }

        public override int EntityId => this.RecipeId;
        public override string DomainKey => OverwritableObject.CreateDomainKey(this.RecipeId, this.DimensionId);

        /// <summary>
        /// Compares the stored subtype name with the name of the percentual recipe subtype,
        /// case-sensitively; a null or different name gives false. JsonIgnore keeps this derived
        /// flag out of the serialized record.
        /// </summary>
        [JsonIgnore]
        public bool IsPercentual =>
            this.DomainSubTypeName == BestmixRecipeSubType.PercentualRecipe.Name;

        /// <summary>
        /// Fills only FormulaSwingUseConstraints, taken from SwingUseConstraints. Every other
        /// setting keeps its default of null or false.
        /// </summary>
        public AuditRecipeParameterSettings GetRecipeParameterSettings() =>
            new AuditRecipeParameterSettings
            {
                FormulaSwingUseConstraints = this.SwingUseConstraints,
            };
    }
}
