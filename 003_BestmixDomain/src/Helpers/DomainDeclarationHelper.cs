/*
 * Builds the declaration text shown for a material. The result is a declared ingredient at 100%, a
 * list of its ingredient declarations grouped by category, or both. GetListOfMaterials groups,
 * sums and sorts the declaration values, and GetDeclarationIngredientText renders each single
 * ingredient.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Helpers
{
    public static class DomainDeclarationHelper
    {
        /// <summary>
        /// The declaration values come through a delegate that is invoked only in the two branches
        /// that print the list.
        /// </summary>
        public static string GetDeclarationIngredientOrCategoryDisplayValue(string declareAsName, int? declarationIngredientId,
            ListDeclarationIngredient declarationIngredient, string materialTypeName, Func<List<IngredientDeclarationValue>> getDeclarationValues)
        {
            if (declareAsName.IsNotNullOrEmpty() && declarationIngredientId.HasValue)
            {
                // Only an Ingredient declared as Product shows both parts, as "<declared
                // ingredient> 100% (<list>)". Any other declare-as value shows just the declared
                // ingredient at 100%.
                if (materialTypeName == BestmixDomainType.Ingredient.Name && declareAsName == Bestmix.Domain.NorrorelEnums.RecipeDeclarationDeclareAs.Product.Name)
                {
                    return declarationIngredient.Description.GetCurrentDataLanguageText() + " 100% (" + GetListOfMaterials(getDeclarationValues()) + ")";
                }
                else return declarationIngredient.Description.GetCurrentDataLanguageText() + " 100%";
            }
            else if (materialTypeName == BestmixDomainType.Ingredient.Name)
                return GetListOfMaterials(getDeclarationValues());

            return string.Empty;
        }

        /// <summary>
        /// Example: A 40% and B 20% in category Minerals plus C 30% with no category give "Minerals
        /// (A 40%, B 20%) 60%, C 30%". Groups are keyed on the DefaultCategory object and sorted by
        /// summed percentage. Items within a group are sorted by their own percentage. Each
        /// uncategorised item is its own entry. A single-item group omits the item's percentage. A
        /// category with an empty description prints like an uncategorised entry, showing only its
        /// first item.
        /// </summary>
        private static string GetListOfMaterials(List<IngredientDeclarationValue> declarationValues)
        {
            // A null list gives an empty string; in the Product branch this yields "... 100% ()".
            if (declarationValues == null) return string.Empty;

            // First we select declarations where there is a category 
            var groupedDeclarationValues = declarationValues.Where(x => x.DefaultCategoryId != null).ToList();

            // Next we create an entry per category for the items that have one
            var categorisedDeclarationValues = groupedDeclarationValues
                .GroupBy(x => x.DefaultCategory)
                .Select(groupedItem => new
                {
                    DeclarationCategoryDescription = groupedItem.Key.DescriptionText,
                    Percentage = groupedItem.Sum(declarationValue => declarationValue.Percentage),
                    DeclarationValues = groupedItem.Select(declarationValue => declarationValue).OrderByDescending(x => x.Percentage).ToList()
                }).ToList();

            // Finally we add an entry for all initial items that do not have a category 
            foreach (var item in declarationValues.Except(groupedDeclarationValues))
                categorisedDeclarationValues.Add(new
                {
                    DeclarationCategoryDescription = string.Empty,
                    Percentage = item.Percentage,
                    DeclarationValues = new List<IngredientDeclarationValue> { item }
                });

            // Sort the groups
            var sortedCategorisedDeclarationValues = categorisedDeclarationValues.OrderByDescending(x => x.Percentage);

            // and join it for the result.
            return string.Join(", ", sortedCategorisedDeclarationValues.Select(x =>
                   (x.DeclarationCategoryDescription.IsNullOrEmpty()) ? GetDeclarationIngredientText(x.DeclarationValues[0], true) :
                   $"{x.DeclarationCategoryDescription} ({string.Join(", ", x.DeclarationValues.Select(y => GetDeclarationIngredientText(y, x.DeclarationValues.Count > 1)))}) {x.Percentage}%"));
        }

        /// <summary>
        /// The percentage is added only on request: uncategorised entries and items in groups of
        /// more than one.
        /// </summary>
        private static string GetDeclarationIngredientText(IngredientDeclarationValue declarationValue, bool showPercentage) =>
                showPercentage ? $"{declarationValue.DeclarationIngredient.DescriptionText} {declarationValue.Percentage}%" : declarationValue.DeclarationIngredient.DescriptionText;
    }
}
