/*
 * Flat audit record of a saved recipe. Collections such as constraints, analysis values and
 * declarations are kept as JSON strings, while general information and parameter settings are
 * stored as individual nullable fields. Two methods regroup those fields into
 * AuditRecipeGeneralInformation and AuditRecipeParameterSettings, each building a new object from
 * the current values on every call. The domain key is built from the recipe id alone, and EntityId
 * reports that same id. IsPercentual is derived from DomainSubTypeName and left out of JSON.
 */
namespace Bestmix.Domain.Dtos.AuditTrail.Events.SavedEvents.Recipe
{
    using System;
    using Norrorel.Framework.Core;
    using Bestmix.Domain.NorrorelEnums;
    using Newtonsoft.Json;

    public class AuditEventRecipeSaved : AuditEventEntitySavedBase
    {
        public int RecipeId { get; set; }
        public string MaterialConstraintsJson { get; set; }
        public string MainMaterialConstraintsJson { get; set; }
        public string MaterialInfosJson { get; set; }
        public string ConsolidatedMaterialConstraintsJson { get; set; }
        public string MaterialExternalConstraintsJson { get; set; }
        public string AnalysisValuesJson { get; set; }
        public string NutrientConstraintsJson { get; set; }
        public string ParameterValuesJson { get; set; }
        public string SwingDeviationsJson { get; set; }
        public string AllergenValuesJson { get; set; }
        public string ClaimValuesJson { get; set; }
        public string DeclarationJson { get; set; }
        public string ListIngredientsSettingsJson { get; set; }

        // GeneralInformation
        public string Code { get; set; }
        public string DescriptionJson { get; set; }
        public string ExtendedDescriptionJson { get; set; }
        public int? FolderId { get; set; }
        public int? ArticleId { get; set; }
        public int? SiteId { get; set; }
        public int? PushPullFrameworkId { get; set; }
        public int? TemplateId { get; set; }
        public int? AnimalTypeId { get; set; }
        public int? StatusId { get; set; }
        public int? Sequence { get; set; }
        public int? ReportCustomerId { get; set; }
        public bool? ActiveVersion { get; set; }
        public string VersionInformationJson { get; set; }

        // RecipeParameterSettings
        public bool? AutocorrectHighestAmount { get; set; }
        public double? BatchWeight { get; set; }
        public bool? BlockedRecipe { get; set; }
        public string CompositionStateIncName { get; set; }
        public string CompositionStateName { get; set; }
        public string EvaporationMethodName { get; set; }
        public double? Evaporation { get; set; }
        public double? EvaporationTill { get; set; }
        /// <summary>
        /// GetRecipeParameterSettings recognises only the names of the DM and Weight feeding-rate
        /// types when it splits this value.
        /// </summary>
        public string FeedingRateTypeName { get; set; }
        public double? FeedingRateValue { get; set; }
        /// <summary>
        /// Copied into AuditRecipeParameterSettings.FormulaSwingUseConstraints, the same target
        /// that the dimension event fills from SwingUseConstraints.
        /// </summary>
        public bool? FormulaSwingUseConstraints { get; set; }
        public double? InclusionRate { get; set; }
        public double? InclusionRateDM { get; set; }
        public bool? OptimizeMinPricePerRefNutr { get; set; }
        public string PricelistSourceName { get; set; }
        public int? ReferenceNutrientId { get; set; }
        public double? ReferenceNutrientValue { get; set; }
        public int? ReferenceRecipeId { get; set; }
        public int? SaveAsIngredientId { get; set; }
        public int? SwingPeriod { get; set; }
        public int? FormulaIngredientPricelistId { get; set; }
        /// <summary>
        /// Non-nullable, so an absent value is recorded as false rather than null, unlike most
        /// settings here.
        /// </summary>
        public bool ApplyIngredientPriceWhenIncluded { get; set; }
        public double? Density { get; set; }
        /// <summary>
        /// CompositionJson and MaterialScrapValuesJson are recorded here, but neither helper method
        /// copies them.
        /// </summary>
        public string CompositionJson { get; set; }
        public string MaterialScrapValuesJson { get; set; }
        public double? Scrap { get; set; }
        public bool ApplyProductionParameters { get; set; }
        /// <summary>
        /// Neither helper method carries IsInserted into its result.
        /// </summary>
        public bool IsInserted { get; set; }

        // Other
        public int? CopiedFromId { get; set; }
        /// <summary>
        /// CopiedFromId goes into the general information, but neither helper method copies
        /// CopiedFromOn.
        /// </summary>
        public DateTime? CopiedFromOn { get; set; }
        public string DomainSubTypeName { get; set; }

        public override int EntityId => this.RecipeId;
        public override string DomainKey => OverwritableObject.CreateDomainKey(this.RecipeId);

        /// <summary>
        /// Uses ordinary string equality, which is ordinal and case-sensitive; a null
        /// DomainSubTypeName gives false.
        /// </summary>
        [JsonIgnore]
        public bool IsPercentual =>
            this.DomainSubTypeName == BestmixRecipeSubType.PercentualRecipe.Name;

        /// <summary>
        /// Copies the general-information fields one to one, including CopiedFromId from the Other
        /// group. Each call returns a fresh object, so edits to it do not reach this event.
        /// </summary>
        public AuditRecipeGeneralInformation GetGeneralInformation() =>
            new AuditRecipeGeneralInformation
            {
                Code = this.Code,
                DescriptionJson = this.DescriptionJson,
                ExtendedDescriptionJson = this.ExtendedDescriptionJson,
                FolderId = this.FolderId,
                ArticleId = this.ArticleId,
                SiteId = this.SiteId,
                PushPullFrameworkId = this.PushPullFrameworkId,
                TemplateId = this.TemplateId,
                AnimalTypeId = this.AnimalTypeId,
                StatusId = this.StatusId,
                CopiedFromId = this.CopiedFromId,
                Sequence = this.Sequence,
                ReportCustomerId = this.ReportCustomerId,
                ActiveVersion = this.ActiveVersion,
                VersionInformationJson = this.VersionInformationJson
            };

        /// <summary>
        /// Copies the parameter settings field by field into a new object, except that the single
        /// FeedingRateTypeName and FeedingRateValue pair is split by type name. Type DM with value
        /// 2.5 gives FeedingRateOnDM 2.5 and FeedingRate null, and Weight gives the reverse. Any
        /// other or null type name leaves both null, so the value is dropped. The name comparisons
        /// are ordinal and case-sensitive.
        /// </summary>
        public AuditRecipeParameterSettings GetRecipeParameterSettings() =>
            new AuditRecipeParameterSettings
            {
                AutocorrectHighestAmount = this.AutocorrectHighestAmount,
                BatchWeight = this.BatchWeight,
                BlockedRecipe = this.BlockedRecipe,
                CompositionStateIncName = this.CompositionStateIncName,
                CompositionStateName = this.CompositionStateName,
                FeedingRateOnDM = this.FeedingRateTypeName == BestmixFormulaFeedingRateType.DM.Name ? this.FeedingRateValue : null,
                FeedingRate = this.FeedingRateTypeName == BestmixFormulaFeedingRateType.Weight.Name ? this.FeedingRateValue : null,
                FormulaSwingUseConstraints = this.FormulaSwingUseConstraints,
                InclusionRateDM = this.InclusionRateDM,
                InclusionRate = this.InclusionRate,
                OptimizeMinPricePerRefNutr = this.OptimizeMinPricePerRefNutr,
                PricelistSourceName = this.PricelistSourceName,
                ReferenceNutrientId = this.ReferenceNutrientId,
                ReferenceNutrientValue = this.ReferenceNutrientValue,
                ReferenceRecipeId = this.ReferenceRecipeId,
                SaveAsIngredientId = this.SaveAsIngredientId,
                SwingPeriod = this.SwingPeriod,
                FormulaIngredientPricelistId = this.FormulaIngredientPricelistId,
                ApplyIngredientPriceWhenIncluded = this.ApplyIngredientPriceWhenIncluded,
                Density = this.Density,
                ApplyProductionParameters = this.ApplyProductionParameters,
                Scrap = this.Scrap,
                Evaporation = this.Evaporation,
                EvaporationMethodName = this.EvaporationMethodName,
                EvaporationTill = this.EvaporationTill
            };
    }
}
