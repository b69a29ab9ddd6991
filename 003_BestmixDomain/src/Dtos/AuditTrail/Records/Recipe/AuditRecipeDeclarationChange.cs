using Bestmix.Domain.Dtos.Formulas;

namespace Bestmix.Domain.Dtos.AuditTrail.Records.Recipe
{
	/// <summary>
	/// One changed declaration field of a material in a recipe, per declaration set and dimension; Parent is the composition item the material sits under.
	/// </summary>
	public class AuditRecipeDeclarationChange
	{
		public int DeclarationSetId { get; set; }

		public int MaterialId { get; set; }

		public string MaterialTypeName { get; set; }

		public int? DimensionId { get; set; }

		public HierarchicalCompositionItem Parent { get; set; }

		public string FieldName { get; set; }

		public string OldValue { get; set; }

		public string NewValue { get; set; }
	}
}
