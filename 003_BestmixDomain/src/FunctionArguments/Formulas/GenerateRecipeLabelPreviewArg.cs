/*
 * Gathers a recipe label, its label definition, the product and the selected language ids for
 * generating a label preview.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class GenerateRecipeLabelPreviewArg : CustomFunctionArgument
	{
		public GenerateRecipeLabelPreviewArg(RecipeLabel recipeLabel, LabelDefinition labelDefinition, Product product, IEnumerable<int> selectedLanguageIds)
		{
			RecipeLabel = recipeLabel;
			LabelDefinition = labelDefinition;
			Product = product;
			SelectedLanguageIds = selectedLanguageIds;
		}

		public RecipeLabel RecipeLabel { get; set; }
		public LabelDefinition LabelDefinition { get; set; }
		public Product Product { get; set; }
		/// <summary>
		/// The sequence is stored as given; if it is a deferred query, it runs again on each
		/// enumeration.
		/// </summary>
		public IEnumerable<int> SelectedLanguageIds { get; set; }
	}
}
