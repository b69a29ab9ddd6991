namespace Bestmix.Domain.Dtos.AuditTrail.Records.Recipe
{
	/// <summary>
	/// One changed field of an external material constraint of a recipe, per dimension.
	/// </summary>
	public class AuditRecipeExternalMaterialConstraintChange
	{
		public int ExternalConstraintId { get; set; }

		public int? DimensionId { get; set; }

		public string FieldName { get; set; }

		public string OldValue { get; set; }

		public string NewValue { get; set; }

		public string OldConstraintTypeName { get; set; }

		public string NewConstraintTypeName { get; set; }
	}
}
