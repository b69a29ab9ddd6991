/*
 * Chooses the icon for a material in a formula, falling back to the material's own image when no
 * special state applies. The constraint-based overloads find the material's constraint and read
 * recipe state from the formula's matching sub-formula. The list-object method reads the same
 * kinds of state straight from the list row.
 */
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Domain.Helpers
{
    public static class FormulaMaterialImageHelper
    {
        public static NorrorelImage GetImage(MaterialConstraint materialConstraint, Formula mainFormula, NorrorelImage materialImage)
        {
            bool isBlockedProduct = false;
            bool isFixedRecipe = false;
            bool isManualRecipe = false;

            // Recipe state is read only for recipe-base types. A missing sub-formula leaves all
            // three flags false.
            if (DomainTypeHelper.IsRecipeBase(materialConstraint.MaterialTypeName))
            {
                RecipeBase? recipeBase = mainFormula.GetSubFormula(materialConstraint.MaterialTypedId);

                isBlockedProduct = recipeBase?.BlockedRecipe ?? false;
                isFixedRecipe = recipeBase?.CompositionStateIncName == BestmixFormulaCompositionState.Fixed.Name;
                isManualRecipe = recipeBase?.CompositionStateIncName == BestmixFormulaCompositionState.Manual.Name;
            }

            // The first match wins. An enzyme beats everything, and a blocked material shows
            // BlockedProduct only when IsProduct also holds. An active product outranks the
            // blocked, fixed and manual recipe states. Since the blocked flag is set only for
            // recipe-base types, BlockedProduct also requires IsRecipeBase.
            if (materialConstraint.IsEnzyme) return BestmixImage.Enzyme;
            else if (DomainTypeHelper.IsProduct(materialConstraint.MaterialTypeName) && isBlockedProduct) return BestmixImage.BlockedProduct;
            else if (materialConstraint.IsActiveProduct) return BestmixImage.ActiveProduct;
            else if (isBlockedProduct) return BestmixImage.BlockedRecipe;
            else if (isFixedRecipe) return BestmixImage.FixedRecipe;
            else if (isManualRecipe) return BestmixImage.RecipeManual;

            return materialImage;
        }

        public static NorrorelImage GetImage(Formula mainFormula, IListObject material)
        {
            // A constraint matches only when its MaterialTypeName equals the material's mapped
            // domain type name and its Id equals the material's Id. With no match, or no
            // constraint list, the material's own image is returned.
            MaterialConstraint? materialConstraint = mainFormula.MaterialConstraints?.FirstOrDefault(x => x.MaterialTypeName == material.GetMappedDomainType().Name && x.Id == material.Id);

            if (materialConstraint == null) return material.Image;
            else return GetImage(materialConstraint, mainFormula, material.Image);
        }

        public static NorrorelImage GetFormulaChangeCompositionProcessingRowImage(IMaterial material)
        {
            // Enzyme icon only for ingredients whose enzyme type is set and whose name is not
            // phytase. Phytase ingredients fall through to the later checks.
            if (material is ListIngredient listIngredient && listIngredient.EnzymeType != null && listIngredient.EnzymeTypeName != BestmixEnzymeType.Phytase.Name) return BestmixImage.Enzyme;
            if (material is ListRecipe listRecipe)
            {
                if (listRecipe.BlockedRecipe) return BestmixImage.BlockedRecipe;
                else if (listRecipe.IsFixedInc) return BestmixImage.FixedRecipe;
                else if (listRecipe.IsManualInc) return BestmixImage.RecipeManual;
            }
            else if (material is ListProduct listProduct)
            {
                if (listProduct.BlockedRecipe) return BestmixImage.BlockedProduct;
                else if (listProduct.ActiveVersion) return BestmixImage.ActiveProduct;
            }

            return material.Image;
        }
    }
}
