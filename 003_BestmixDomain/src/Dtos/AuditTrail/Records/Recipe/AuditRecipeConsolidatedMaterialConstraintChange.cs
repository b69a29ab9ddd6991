namespace Bestmix.Domain.Dtos.AuditTrail.Records.Recipe
{
	/// <summary>
	/// One changed field of a consolidated material constraint of a recipe, per dimension.
	/// </summary>
	public class AuditRecipeConsolidatedMaterialConstraintChange
	{
		public int MaterialId { get; set; }

		public string MaterialTypeName { get; set; }

		public int? DimensionId { get; set; }

		public string FieldName { get; set; }

		public string OldValue { get; set; }

		public string NewValue { get; set; }

		public string OldConstraintTypeName { get; set; }

		public string NewConstraintTypeName { get; set; }
	}
}
