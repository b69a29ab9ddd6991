/*
 * Returns the linked tags for multiblend post-processing; the list is stored as given and can be
 * replaced through its setter.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
	public class RecipeMultiblendGetAdditionalPostProcessingDataResult : CustomFunctionArgument
	{
		public RecipeMultiblendGetAdditionalPostProcessingDataResult(List<ListTag> linkedTags)
		{
			LinkedTags = linkedTags;
		}

		public List<ListTag> LinkedTags { get; set; }
	}
}
