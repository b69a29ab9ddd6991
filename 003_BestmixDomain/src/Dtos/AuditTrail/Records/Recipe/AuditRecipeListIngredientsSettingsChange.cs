/*
 * Records one changed list-of-ingredients setting for the audit trail: the values that identify
 * the setting, plus the field name and its old and new value. The key constructor copies nine
 * identifying values from an AuditRecipeListIngredientsSettingsChangeKey. DimensionId, FieldName,
 * OldValue and NewValue are not taken from the key and must be set afterwards.
 */
using Bestmix.Domain.Dtos.Formulas;

namespace Bestmix.Domain.Dtos.AuditTrail.Records.Recipe {
    public class AuditRecipeListIngredientsSettingsChange {
        public AuditRecipeListIngredientsSettingsChange() { }

        public AuditRecipeListIngredientsSettingsChange(AuditRecipeListIngredientsSettingsChangeKey key) {
            LabelDefinitionId = key.LabelDefinitionId;
            DeclarationSetId = key.DeclarationSetId;
            AlternativeSetId = key.AlternativeSetId;
            LayoutComponentId = key.LayoutComponentId;
            MaterialTypeName = key.MaterialTypeName;
            MaterialId = key.MaterialId;
            VisualMaterialId = key.VisualMaterialId;
            Parent = key.Parent;
            PriorityId = key.PriorityId;
        }

        public int? LabelDefinitionId { get; set; }
        public int? DeclarationSetId { get; set; }
        public int? AlternativeSetId { get; set; }
        public int? LayoutComponentId { get; set; }
        public int? MaterialId { get; set; }
        public string MaterialTypeName { get; set; }
        public int? VisualMaterialId { get; set; }
        public HierarchicalCompositionItem Parent { get; set; }
        public int? PriorityId { get; set; }
        /// <summary>
        /// Not filled by the key constructor, so it stays null unless set separately.
        /// </summary>
        public int? DimensionId { get; set; }
        public string FieldName { get; set; }
        public string NewValue { get; set; }
        public string OldValue { get; set; }
    }
}
