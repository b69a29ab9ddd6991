/*
 * Carries the ids needed to update detail rows: label definition, declaration set, optional
 * alternative set and layout component, plus a split-category flag.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class RecipeUpdateDetailRowsArg : CustomFunctionArgument
	{
		public RecipeUpdateDetailRowsArg(int labelDefinitionId, int declarationSetId, int? alternativeSetId, int layoutComponentId, bool splitCategory)
		{
			LabelDefinitionId = labelDefinitionId;
			DeclarationSetId = declarationSetId;
			AlternativeSetId = alternativeSetId;
			LayoutComponentId = layoutComponentId;
			SplitCategory = splitCategory;
		}

		public int LabelDefinitionId { get; set; }

		public int DeclarationSetId { get; set; }

		/// <summary>
		/// The only nullable id here; null means no alternative set was chosen.
		/// </summary>
		public int? AlternativeSetId { get; set; }

		public int LayoutComponentId { get; set; }

		public bool SplitCategory { get; set; }
	}
}
