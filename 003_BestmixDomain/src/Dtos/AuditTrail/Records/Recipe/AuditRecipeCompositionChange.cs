namespace Bestmix.Domain.Dtos.AuditTrail.Records.Recipe
{
	/// <summary>
	/// One changed composition field of a material in a recipe, per dimension; ProductIdAtSave holds the product id as it was when saved.
	/// </summary>
	public class AuditRecipeCompositionChange
	{
		public int MaterialId { get; set; }

		public string MaterialTypeName { get; set; }

		public int? DimensionId { get; set; }

		public int? ProductIdAtSave { get; set; }

		public string FieldName { get; set; }

		public string ActionName { get; set; }

		public string OldValue { get; set; }

		public string NewValue { get; set; }

		public string OldTypeName { get; set; }

		public string NewTypeName { get; set; }
	}
}
