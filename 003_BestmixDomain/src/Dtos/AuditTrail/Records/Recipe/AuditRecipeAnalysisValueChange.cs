namespace Bestmix.Domain.Dtos.AuditTrail.Records.Recipe
{
	/// <summary>
	/// One changed analysis value of a recipe, per nutrient and dimension.
	/// </summary>
	public class AuditRecipeAnalysisValueChange
	{
		public int NutrientId { get; set; }

		public int? DimensionId { get; set; }

		public string FieldName { get; set; }

		public string OldValue { get; set; }

		public string NewValue { get; set; }
	}
}
