/*
 * Holds one audited change to a field of a formula's main-material constraint, identified by
 * formula, material and optional dimension, with old and new value and constraint type as text.
 */
namespace Bestmix.Domain.Dtos.AuditTrail.Records.Recipe
{
	public class AuditRecipeMainMaterialConstraintChange
	{
		public int FormulaId { get; set; }

		public string FormulaTypeName { get; set; }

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
