/*
 * Chooses where a recipe's typed ids are read from, based on the name of the change-constraints
 * option.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Domain.Enums
{
    public static class RecipeTypedIdsSourceExtensions
    {
        public static RecipeTypedIdsSource DetermineTypedIdSource(this string changeConstraintsFor, bool getFromRecipeComposition = true)
        {
            // Only the Composition option's name uses the flag: true reads the recipe composition,
            // false the material constraints. Any other name, null included, gives the
            // consolidated composition.
            if (changeConstraintsFor == BestmixChangeConstraintsForOption.Composition.Name)
            {
                return getFromRecipeComposition
                    ? RecipeTypedIdsSource.FromComposition
                    : RecipeTypedIdsSource.FromMaterialConstraints;
            }

            return RecipeTypedIdsSource.FromConsolidatedComposition;
        }
    }
}
