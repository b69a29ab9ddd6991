namespace Bestmix.Domain.Dtos.AuditTrail.Records.Recipe
{
	/// <summary>
	/// One changed general field of a recipe, with the old and new value as text.
	/// </summary>
	public class AuditRecipeGeneralInformationChange
	{
		public int RecipeId { get; set; }

		public string FieldName { get; set; }

		public string OldValue { get; set; }

		public string NewValue { get; set; }
	}
}
