/*
 * Lists the declaration set ids and layout component ids whose data is needed to save a
 * declaration as an ingredient declaration.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class GetDeclarationDataForSaveAsIngredientDeclarationArg : CustomFunctionArgument
	{
		public GetDeclarationDataForSaveAsIngredientDeclarationArg(List<int> declarationSetIds, List<int> layoutComponentIds)
		{
			DeclarationSetIds = declarationSetIds;
			LayoutComponentIds = layoutComponentIds;
		}

		public List<int> DeclarationSetIds { get; set; }
		public List<int> LayoutComponentIds { get; set; }
	}
}
