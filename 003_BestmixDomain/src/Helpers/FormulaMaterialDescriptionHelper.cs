/*
 * Picks the text shown for a formula material. Ingredients prefer an overlay description, taken
 * first from the composition value and then from the constraint. Any other material, or an
 * ingredient with a blank overlay, uses the material's own description text.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Domain.Helpers
{
    public static class FormulaMaterialDescriptionHelper
    {
        public static string GetDescription(
            MaterialConstraint materialConstraint,
            CompositionValue compositionValue)
        {
            var ingredientOverlayDescription = GetIngredientOverlayDescription(materialConstraint, compositionValue);
            // A whitespace-only overlay is treated as absent, so the material's description is
            // used. A null constraint yields null.
            return materialConstraint?.MaterialTypeName == BestmixDomainType.Ingredient.Name &&
                   !string.IsNullOrWhiteSpace(ingredientOverlayDescription)
                ? ingredientOverlayDescription
                : materialConstraint?.Material?.DescriptionText;
        }

        public static string GetIngredientOverlayDescription(
            MaterialConstraint materialConstraint,
            CompositionValue compositionValue)
        {
            // The composition value's overlay wins whenever it is non-null, even if it is empty.
            // An empty string there hides the constraint's overlay, and GetDescription then falls
            // back to the material's description.
            return materialConstraint?.MaterialTypeName == BestmixDomainType.Ingredient.Name
                ? compositionValue?.IngredientOverlayDescription ?? materialConstraint?.IngredientOverlayDescription
                : null;
        }
    }
}
