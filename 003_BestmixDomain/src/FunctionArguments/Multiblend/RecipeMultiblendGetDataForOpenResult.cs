/*
 * Returns the recipe project template for opening; the property has a setter, so the template can
 * be replaced after construction.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendGetDataForOpenResult : CustomFunctionArgument
    {
        public RecipeMultiblendGetDataForOpenResult(RecipeProjectTemplate projectTemplate)
        {
            ProjectTemplate = projectTemplate;
        }

        public RecipeProjectTemplate ProjectTemplate { get; set; }
    }
}
