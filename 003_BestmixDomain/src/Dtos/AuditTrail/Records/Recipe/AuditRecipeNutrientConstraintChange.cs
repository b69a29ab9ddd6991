/*
 * Holds one audited change to a nutrient constraint field, with optional dimension, its constraint
 * type, and old and new values as text.
 */
namespace Bestmix.Domain.Dtos.AuditTrail.Records.Recipe
{
	public class AuditRecipeNutrientConstraintChange
	{
		public int NutrientId { get; set; }

		public int? DimensionId { get; set; }

		public string FieldName { get; set; }

		public string ConstraintTypeName { get; set; }

		public string OldValue { get; set; }

		public string NewValue { get; set; }
	}
}
