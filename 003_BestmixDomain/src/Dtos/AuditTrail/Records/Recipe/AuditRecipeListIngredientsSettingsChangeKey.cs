/*
 * Identifies which list-of-ingredients labeling setting an audited change belongs to. It copies
 * ids from a settings value, its ingredient-details value and, depending on the constructor, a
 * detail row, a priority row or an extra constraint. Because it is a record, two keys are equal
 * when every property matches, so a key built from the same inputs compares equal to an earlier
 * one. Properties a constructor does not copy keep their default of null, and those nulls take
 * part in equality too.
 */
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Dtos.Formulas;
// ReSharper disable RedundantNameQualifier

namespace Bestmix.Domain.Dtos.AuditTrail.Records.Recipe
{
    public record AuditRecipeListIngredientsSettingsChangeKey
    {
        /// <summary>
        /// Coarsest key: only the four setting-level ids are copied, so the material fields, Parent
        /// and PriorityId stay null.
        /// </summary>
        public AuditRecipeListIngredientsSettingsChangeKey(ListIngredientsSettingValue value, LabelingComponentSettingsIngredientDetailsValue detailsValue)
        {
            LabelDefinitionId = value.LabelDefinitionId;
            DeclarationSetId = value.DeclarationSetId;
            AlternativeSetId = value.AlternativeSetId;
            LayoutComponentId = detailsValue.LayoutComponentId;
        }

        /// <summary>
        /// Adds the material identity and Parent of a detail row while PriorityId stays null, which
        /// keeps this key distinct from one built with a priority row for the same row.
        /// </summary>
        public AuditRecipeListIngredientsSettingsChangeKey(ListIngredientsSettingValue value, LabelingComponentSettingsIngredientDetailsValue detailsValue, LabelingListOfIngredientDetailRow row)
        {
            LabelDefinitionId = value.LabelDefinitionId;
            DeclarationSetId = value.DeclarationSetId;
            AlternativeSetId = value.AlternativeSetId;
            LayoutComponentId = detailsValue.LayoutComponentId;
            MaterialTypeName = row.MaterialTypeName;
            MaterialId = row.MaterialId;
            VisualMaterialId = row.VisualMaterialId;
            Parent = row.Parent;
        }

        /// <summary>
        /// Same as the row-level key plus the priority row's Id, so each priority entry under one
        /// row gets its own key.
        /// </summary>
        public AuditRecipeListIngredientsSettingsChangeKey(ListIngredientsSettingValue value, LabelingComponentSettingsIngredientDetailsValue detailsValue, LabelingListOfIngredientDetailRow row, LabelingListOfIngredientDetailPriorityRow priorityRow)
        {
            LabelDefinitionId = value.LabelDefinitionId;
            DeclarationSetId = value.DeclarationSetId;
            AlternativeSetId = value.AlternativeSetId;
            LayoutComponentId = detailsValue.LayoutComponentId;
            MaterialTypeName = row.MaterialTypeName;
            MaterialId = row.MaterialId;
            VisualMaterialId = row.VisualMaterialId;
            Parent = row.Parent;
            PriorityId = priorityRow.Id;
        }

        /// <summary>
        /// Takes PriorityId from the extra constraint but copies no material fields or Parent. Such
        /// a key therefore differs from a priority-row key that has those fields set, even when the
        /// PriorityId matches.
        /// </summary>
        public AuditRecipeListIngredientsSettingsChangeKey(ListIngredientsSettingValue value, LabelingComponentSettingsIngredientDetailsValue detailsValue, LabelingListOfIngredientDetailExtraConstraint extraConstraint)
        {
            LabelDefinitionId = value.LabelDefinitionId;
            DeclarationSetId = value.DeclarationSetId;
            AlternativeSetId = value.AlternativeSetId;
            LayoutComponentId = detailsValue.LayoutComponentId;
            PriorityId = extraConstraint.PriorityId;
        }

        /// <summary>
        /// Declaration layout
        /// </summary>
        public int? LabelDefinitionId { get; set; }

        /// <summary>
        /// Declaration set
        /// </summary>
        public int? DeclarationSetId { get; set; }

        /// <summary>
        /// Alternative set
        /// </summary>
        public int? AlternativeSetId { get; set; }

        /// <summary>
        /// Component set
        /// </summary>
        public int? LayoutComponentId { get; set; }

        /// <summary>
        /// Material
        /// </summary>
        public int? MaterialId { get; set; }

        /// <summary>
        /// Material type
        /// </summary>
        public string MaterialTypeName { get; set; }

        /// <summary>
        /// Visual material id
        /// </summary>
        public int? VisualMaterialId { get; set; }

        /// <summary>
        /// Parent
        /// </summary>
        public HierarchicalCompositionItem Parent { get; set; }

        /// <summary>
        /// Priority
        /// </summary>
        public int? PriorityId { get; set; }
    }
}
