/*
 * Holds the declaration settings for one layout component: an optional declare-as name, the split
 * and recalculate-to-hundred flags, and the ordered rows to declare. Each DeclarationRow is built
 * either for a declaration category, optionally with an ingredient, or from an ingredient list
 * detail row, whose material fields it copies.
 */
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Dtos.Formulas;

namespace Bestmix.Domain.Dtos.Labeling {
	public class LayoutComponentDeclarationData {

		#region Properties
		public string? LayoutComponentDeclareAsName { get; set; }
		public bool SplitCategory { get; set; }
		public bool RecalculateToHundred { get; set; }
		public List<DeclarationRow> DeclarationRows { get; set; } = [];
		#endregion
	}

	public class DeclarationRow {
		public DeclarationRow(int? declarationCategoryId) {
			DeclarationCategoryId = declarationCategoryId;
		}
		public DeclarationRow(int? declarationCategoryId, int? declarationIngredientId) {
			DeclarationCategoryId = declarationCategoryId;
			DeclarationIngredientId = declarationIngredientId;

		}
		/// <summary>
		/// Copies the material fields only, so DeclarationCategoryId and DeclarationIngredientId
		/// stay null. The other constructors leave MaterialTypeName null and MaterialId 0.
		/// </summary>
		public DeclarationRow(LabelingListOfIngredientDetailRow labelingListOfIngredientDetailRow) {
			MaterialId = labelingListOfIngredientDetailRow.MaterialId;
			MaterialTypeName = labelingListOfIngredientDetailRow.MaterialTypeName;
			Parent = labelingListOfIngredientDetailRow.Parent;
			VisualMaterialId = labelingListOfIngredientDetailRow.VisualMaterialId;
			ProcessingAid = labelingListOfIngredientDetailRow.ProcessingAid;
			HasAllergens = labelingListOfIngredientDetailRow.HasAllergens;
			TargetValue = labelingListOfIngredientDetailRow.TargetValue;
		}
		#region Properties
		public int? DeclarationCategoryId { get; set; }
		public int? DeclarationIngredientId { get; set; }
		public int MaterialId { get; set; }
		public string MaterialTypeName { get; set; }
		public HierarchicalCompositionItem? Parent { get; set; }
		public int? VisualMaterialId { get; set; }
		/// <summary>
		/// These flags start false in every constructor and are set afterwards.
		/// </summary>
		public bool PrintValue { get; set; }
		public bool SplitCategory { get; set; }
		public bool Remove { get; set; }
		public bool ProcessingAid { get; set; }
		public bool HasAllergens { get; set; }
		public double? TargetValue { get; set; }
		#endregion
	}
}
