/*
 * Holds one audited change to a material constraint field: which material, optional dimension and
 * product at save time, the action taken, and the old and new value and constraint type as
 * strings.
 */
namespace Bestmix.Domain.Dtos.AuditTrail.Records.Recipe
{
	public class AuditRecipeMaterialConstraintChange
	{
		public int MaterialId { get; set; }

		public string MaterialTypeName { get; set; }

		public int? DimensionId { get; set; }

        public int? ProductIdAtSave { get; set; }

        public string FieldName { get; set; }

		public string ActionName { get; set; }

		public string OldValue { get; set; }

		public string NewValue { get; set; }

		public string OldConstraintTypeName { get; set; }

		public string NewConstraintTypeName { get; set; }
	}
}
