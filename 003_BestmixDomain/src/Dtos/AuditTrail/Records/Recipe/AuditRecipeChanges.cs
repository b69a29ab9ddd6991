/*
 * Collects every kind of recipe change recorded in one audit entry into sixteen lists, one per
 * area, such as materials, nutrients, parameters, allergens, claims, declarations and composition.
 * Each list starts empty, so a newly built object reports no changes. IsEmpty is true only when
 * all sixteen lists pass the framework's IsNullOrEmpty check, and HasChanges is its negation.
 * Callers fill whichever lists apply and read HasChanges to decide whether the entry holds
 * anything.
 */
using System.Collections.Generic;
using Norrorel.Framework.Extensions;

namespace Bestmix.Domain.Dtos.AuditTrail.Records.Recipe {
    public class AuditRecipeChanges : IAuditChanges {
        /// <summary>
        /// Starts as an empty list so callers can add to it directly without creating it first; the
        /// setter can still replace the whole list.
        /// </summary>
        public List<AuditRecipeGeneralInformationChange> GeneralInformationChanges { get; set; } = new List<AuditRecipeGeneralInformationChange>();
        public List<AuditRecipeMaterialConstraintChange> MaterialConstraintChanges { get; set; } = new List<AuditRecipeMaterialConstraintChange>();
        public List<AuditRecipeMainMaterialConstraintChange> MainMaterialConstraintChanges { get; set; } = new List<AuditRecipeMainMaterialConstraintChange>();
        public List<AuditRecipeConsolidatedMaterialConstraintChange> ConsolidatedMaterialConstraintChanges { get; set; } = new List<AuditRecipeConsolidatedMaterialConstraintChange>();
        public List<AuditRecipeExternalMaterialConstraintChange> ExternalMaterialConstraintChanges { get; set; } = new List<AuditRecipeExternalMaterialConstraintChange>();
        public List<AuditRecipeAnalysisValueChange> AnalysisValueChanges { get; set; } = new List<AuditRecipeAnalysisValueChange>();
        public List<AuditRecipeNutrientConstraintChange> NutrientConstraintChanges { get; set; } = new List<AuditRecipeNutrientConstraintChange>();
        public List<AuditRecipeParameterChange> ParameterChanges { get; set; } = new List<AuditRecipeParameterChange>();
        public List<AuditRecipeParameterSettingsChange> ParameterSettingsChanges { get; set; } = new List<AuditRecipeParameterSettingsChange>();
        public List<AuditRecipeSwingDeviationChange> SwingDeviationChanges { get; set; } = new List<AuditRecipeSwingDeviationChange>();
        public List<AuditRecipeAllergenChange> AllergenChanges { get; set; } = new List<AuditRecipeAllergenChange>();
        public List<AuditRecipeClaimChange> ClaimChanges { get; set; } = new List<AuditRecipeClaimChange>();
        public List<AuditRecipeDeclarationChange> DeclarationChanges { get; set; } = new List<AuditRecipeDeclarationChange>();
        public List<AuditRecipeListIngredientsSettingsChange> ListIngredientsSettingsChanges { get; set; } = new List<AuditRecipeListIngredientsSettingsChange>();
        public List<AuditRecipeProductionPropertyChange> ProductionPropertyChanges { get; set; } = new List<AuditRecipeProductionPropertyChange>();
        public List<AuditRecipeCompositionChange> CompositionChanges { get; set; } = new List<AuditRecipeCompositionChange>();

        /// <summary>
        /// Computed on every read, not stored. Example: one item in AllergenChanges and all other
        /// lists empty makes IsEmpty false, so HasChanges is true.
        /// </summary>
        public bool HasChanges => !IsEmpty();

        /// <summary>
        /// Stops at the first list that has items; the order of the checks does not change the
        /// result. A new change list must also be added here, or entries that exist only in that
        /// list would leave the record reported as empty.
        /// </summary>
        public bool IsEmpty() =>
            GeneralInformationChanges.IsNullOrEmpty() &&
            MaterialConstraintChanges.IsNullOrEmpty() &&
            MainMaterialConstraintChanges.IsNullOrEmpty() &&
            ConsolidatedMaterialConstraintChanges.IsNullOrEmpty() &&
            ExternalMaterialConstraintChanges.IsNullOrEmpty() &&
            AnalysisValueChanges.IsNullOrEmpty() &&
            NutrientConstraintChanges.IsNullOrEmpty() &&
            ParameterChanges.IsNullOrEmpty() &&
            ParameterSettingsChanges.IsNullOrEmpty() &&
            SwingDeviationChanges.IsNullOrEmpty() &&
            AllergenChanges.IsNullOrEmpty() &&
            DeclarationChanges.IsNullOrEmpty() &&
            ListIngredientsSettingsChanges.IsNullOrEmpty() &&
            ProductionPropertyChanges.IsNullOrEmpty() && 
            CompositionChanges.IsNullOrEmpty() &&
            ClaimChanges.IsNullOrEmpty();
    }
}
