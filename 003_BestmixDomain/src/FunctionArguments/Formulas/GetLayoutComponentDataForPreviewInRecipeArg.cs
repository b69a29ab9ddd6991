/*
 * Carries a recipe and the label, declaration set, language and parameter ids needed to build
 * layout component data for a preview within that recipe.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class GetLayoutComponentDataForPreviewInRecipeArg : CustomFunctionArgument
	{
		/// <summary>
		/// The ids are stored as given; only AlternativeSetId can be null.
		/// </summary>
		public GetLayoutComponentDataForPreviewInRecipeArg(Recipe recipe, int layoutComponentId, int labelDefinitionId, int declarationSetId, int? alternativeSetId, int language1Id, EntityIdBlobCollection extraLanguageIds, EntityIdBlobCollection parameterIds)
		{
			Recipe = recipe;
			LayoutComponentId = layoutComponentId;
			LabelDefinitionId = labelDefinitionId;
			DeclarationSetId = declarationSetId;
			AlternativeSetId = alternativeSetId;
			Language1Id = language1Id;
			ExtraLanguageIds = extraLanguageIds;
			ParameterIds = parameterIds;
		}

		public Recipe Recipe { get; set; }
		public int LayoutComponentId { get; set; }
		public int LabelDefinitionId { get; set; }
		public int DeclarationSetId { get; set; }
		public int? AlternativeSetId { get; set; }
		public int Language1Id { get; set; }
		/// <summary>
		/// Extra language ids and parameter ids arrive as blob id collections rather than lists.
		/// </summary>
		public EntityIdBlobCollection ExtraLanguageIds { get; set; }
		public EntityIdBlobCollection ParameterIds { get; set; }
	}
}
