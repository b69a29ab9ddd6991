/*
 * Describes a recipe copy check: the source recipe and whether the copy goes to an existing
 * recipe.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class RecipeCheckProductMasterForCopyArg : CustomFunctionArgument
    {
        public RecipeCheckProductMasterForCopyArg()
        {
        }

        public RecipeCheckProductMasterForCopyArg(
            ListRecipe sourceRecipe,
            bool isCopyToExisting)
        {
            // Only Code, SiteId and CustomerId are carried over from the list row into a new
            // Recipe, and every other Recipe property keeps its default. A null sourceRecipe
            // throws NullReferenceException here.
            SourceRecipe = new Recipe()
            {
                Code = sourceRecipe.Code,
                SiteId = sourceRecipe.SiteId,
                CustomerId = sourceRecipe.CustomerId,
            };
            IsCopyToExisting = isCopyToExisting;
        }

        public Recipe SourceRecipe { get; set; }
        public bool IsCopyToExisting { get; set; }
    }
}
