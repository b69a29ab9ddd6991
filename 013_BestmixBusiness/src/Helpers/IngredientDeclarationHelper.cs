/*
 * Appends one IngredientDeclarationValue per declaration ingredient to a list owned by the caller.
 * Each value gets Percentage 100, the ingredient's own ids and optionally a default category. The
 * domain-object overload converts its arguments to list objects and delegates to the list
 * overload.
 */
using System.Linq;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.Helpers;
public static class IngredientDeclarationHelper
{
    /// <summary>
    /// Wraps the single ingredient in a one-element collection and leaves declarationMethodId null.
    /// </summary>
    public static void AddDeclarationValues(DeclarationIngredient declarationIngredient, DeclarationSet declarationSet,
        IList<IngredientDeclarationValue> declarationValues, bool setDefaultCategory = true)
    {
        AddDeclarationValues([declarationIngredient.ConvertToListObject() as ListDeclarationIngredient],
            declarationSet.ConvertToListObject() as ListDeclarationSet, declarationValues, setDefaultCategory);
    }

    public static void AddDeclarationValues(IEnumerable<ListDeclarationIngredient> declarationIngredients,
        ListDeclarationSet? declarationSet, IList<IngredientDeclarationValue> declarationValues,
        bool setDefaultCategory = true, int? declarationMethodId = null)
    {
        foreach (var declarationIngredient in declarationIngredients)
        {
            // Key is recomputed after every Add, so keys keep rising. Example: existing keys 0 and
            // 4 plus two ingredients give 5 then 6, and an empty list starts at 0.
            var declarationValue = new IngredientDeclarationValue()
            {
                Key = declarationValues.Any() ? declarationValues.Select(x => x.Key).Max() + 1 : 0,
                DeclarationIngredientId = declarationIngredient.Id,
                DeclarationSetId = declarationIngredient.DeclarationSetId,
                DeclarationMethodId = declarationMethodId,
                Percentage = 100.00
            };

            // A default is set only when the ingredient has exactly one category. Additives need
            // nothing more; Regular ingredients also need a non-null set with CategoryAsDefault;
            // other types get none.
            if (setDefaultCategory)
            {
                if (declarationIngredient.TypeName == DeclarationIngredientType.Additive.Name)
                {
                    if (declarationIngredient.Categories.EntityIds.Count == 1)
                    {
                        declarationValue.DefaultCategoryId = declarationIngredient.Categories.ListObjects.First().Id;
                    }
                }
                else if (declarationIngredient.TypeName == DeclarationIngredientType.Regular.Name)
                {
                    if (declarationIngredient.Categories.EntityIds.Count == 1 && declarationSet != null &&
                        declarationSet.CategoryAsDefault)
                    {
                        declarationValue.DefaultCategoryId = declarationIngredient.Categories.ListObjects.First().Id;
                    }
                }
            }

            // Mutates the passed list in place, so it must accept additions.
            declarationValues.Add(declarationValue);
        }
    }
}
