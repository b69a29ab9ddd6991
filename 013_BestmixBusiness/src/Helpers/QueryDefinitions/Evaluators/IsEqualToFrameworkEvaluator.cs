/*
 * Compares one property of a formula, chosen by name, with the same property of a framework recipe
 * list object. Recipes and products go through the same four comparisons: code with ordinal
 * case-insensitive rules, and folder, site and animal type ids by equality. Any other formula type
 * or property name throws ArgumentOutOfRangeException.
 */
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Business.Helpers.QueryDefinitions.Evaluators;

public static class IsEqualToFrameworkEvaluator
{
    public static bool Evaluate(Formula formula, EqualToFrameworkFormulaFilter filter, ListRecipe frameworkRecipe)
    {
        var comparer = StringComparer.OrdinalIgnoreCase;

        // The type pattern is matched before the property name is read, so an unsupported formula
        // type throws whatever property is asked for.
        return formula switch
        {
            Recipe recipe => filter.PropertyName switch
            {
                "Code" => comparer.Compare(frameworkRecipe.Code, recipe.Code) == 0,
                "Folder" => frameworkRecipe.FolderId == recipe.FolderId,
                "Site" => frameworkRecipe.SiteId == recipe.SiteId,
                "AnimalType" => frameworkRecipe.AnimalTypeId == recipe.AnimalTypeId,
                _ => throw new ArgumentOutOfRangeException(nameof(formula))
            },
            Product product => filter.PropertyName switch
            {
                "Code" => comparer.Compare(frameworkRecipe.Code, product.Code) == 0,
                "Folder" => frameworkRecipe.FolderId == product.FolderId,
                "Site" => frameworkRecipe.SiteId == product.SiteId,
                "AnimalType" => frameworkRecipe.AnimalTypeId == product.AnimalTypeId,
                _ => throw new ArgumentOutOfRangeException(nameof(formula))
            },
            _ => throw new ArgumentOutOfRangeException(nameof(formula))
        };
    }
}
