/*
 * Rebuilds an ingredient's enzyme nutritional-raise data from the enzyme materials in a
 * composition, treating NSP protease ingredient enzyme models as a cocktail. UpdateCocktailEnzyme
 * clears the ingredient's enzyme fields and pairs constraints that have an enzyme model with
 * positive composition amounts. For each NSP protease ingredient material, it picks the inclusion
 * rate nearest the evaporation-corrected amount and adds that rate's raises per nutrient and per
 * ingredient. When DetermineOtherEnzymesUsed reports other NSP protease materials, the raises are
 * scaled by diminishing-effectiveness factors.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Business.Helpers;

public static class SaveAsIngredientCocktailEnzymeHelper
{
    /// <summary>
    /// Does nothing when the constraints, the composition or the ingredient is null; otherwise the
    /// ingredient is changed in place.
    /// </summary>
    public static void UpdateCocktailEnzyme(MaterialConstraintCollection? materialConstraints, CompositionValueCollection? composition, double evaporationFactor, double? inclusionRate, Ingredient? ingredient)
    {
        if (materialConstraints != null && composition != null && ingredient != null)
        {
            // The reset runs before any enzyme check, so an ingredient with no usable NSP protease
            // material ends with empty raises and null type name and rate, while
            // EnzymeUseIngredientId and EnzymeModels stay as they were.
            ingredient.EnzymeInclusionRateNutritionalRaises = new EnzymeInclusionRateNutritionalRaiseCollection();
            ingredient.EnzymeTypeName = null;
            ingredient.EnzymeInclusionRate = null;

            // Select enzyme materials in this composition.
            var enzymeMaterials = materialConstraints
                .Where(x => x.EnzymeModel != null)
                .Join(
                    composition.Where(x => x.AmountAbsolute > 0),
                    x => x.MaterialTypedId,
                    x => x.MaterialTypedId,
                    (MaterialConstraint, CompositionValue) => (Amount: CompositionValue.AmountAbsolute!.Value, MaterialConstraint))
                .ToList();

            // Only NSP protease ingredient models add raises, but every enzyme material stays in
            // enzymeMaterials so it can still trigger diminishing effectiveness.
            var nspProteaseMaterials = enzymeMaterials.Where(x => x.MaterialConstraint.EnzymeModel!.DomainSubTypeName == BestmixEnzymeModelType.NSPProteaseIngredientEnzymeModel.Name).ToList();
            if (nspProteaseMaterials.Any())
            {
                foreach (var enzymeMaterial in nspProteaseMaterials)
                {
                    // Determine closest activity for the added amount of enzyme.
                    var amount = enzymeMaterial.Amount / evaporationFactor;
                    // Example: amount 0.2 with evaporationFactor 0.8 gives 0.25; for rates 0.1,
                    // 0.2 and 0.3 the distances are 0.15, 0.05 and 0.05, and the stable OrderBy
                    // keeps the first tie, 0.2. A rate with no amount counts as 0.
                    var enzymeActivity = enzymeMaterial.MaterialConstraint.EnzymeModel!.EnzymeInclusionRates.OrderBy(y => Math.Abs(y.Amount.GetValueOrDefault() - amount)).FirstOrDefault();
                    if (enzymeActivity != null && enzymeActivity.NutritionalRaises.Any())
                    {
                        // Check for other nsp protease materials in the composition.
                        var diminishingEffectiveness = enzymeMaterial.MaterialConstraint.EnzymeModel!.DiminishingEffectiveness;
                        // Computed once per material and reused for every nutrient group below.
                        var (hasOtherNSPProteaseIngredient, hasOtherNSPProteaseCompound) = DetermineOtherEnzymesUsed(enzymeMaterials, enzymeMaterial.MaterialConstraint, diminishingEffectiveness);

                        // Apply the effect of enzymes to the ingredient.
                        enzymeActivity.NutritionalRaises.SelectMany(
                                y => y.IngredientNutritionalRaises,
                                (y, z) => new
                                {
                                    y.NutrientId,
                                    z.IngredientId,
                                    z.AbsoluteRaise,
                                    z.PercentRaise
                                })
                            .Where(x => x.AbsoluteRaise.HasValue || x.PercentRaise.HasValue)
                            .GroupBy(x => x.NutrientId)
                            .ForEach(raises =>
                            {
                                var nutrientId = raises.Key;

                                // Starts neutral; with both flags set, factors 0.8 and 0.5
                                // multiply to 0.4. A nutrient with no diminishing entry keeps 1.0.
                                var nutritionalRaiseFactor = 1.0;
                                if (hasOtherNSPProteaseIngredient || hasOtherNSPProteaseCompound)
                                {
                                    var dimEffValue = diminishingEffectiveness.GetByDomainKey(nutrientId.ToString());
                                    if (dimEffValue != null)
                                    {
                                        if (hasOtherNSPProteaseIngredient && dimEffValue.NspProteaseOnIngredient.HasValue) nutritionalRaiseFactor *= dimEffValue.NspProteaseOnIngredient.Value;
                                        if (hasOtherNSPProteaseCompound && dimEffValue.NspProteaseOnComposition.HasValue) nutritionalRaiseFactor *= dimEffValue.NspProteaseOnComposition.Value;
                                    }
                                }

                                // Looks up by the DomainKey of a throwaway object, so the same
                                // nutrient from several NSP protease materials merges into one
                                // entry.
                                var nutritionalRaise = ingredient.EnzymeInclusionRateNutritionalRaises!.GetByDomainKey(new EnzymeInclusionRateNutritionalRaise { NutrientId = nutrientId }.DomainKey);
                                if (nutritionalRaise == null)
                                {
                                    ingredient.EnzymeInclusionRateNutritionalRaises.Add(nutritionalRaise = new EnzymeInclusionRateNutritionalRaise { NutrientId = nutrientId });
                                }

                                foreach (var ingredientNutritionalRaise in raises)
                                {
                                    // Same keyed lookup per ingredient id inside the nutrient
                                    // entry, so repeated ingredient ids add up rather than
                                    // duplicating.
                                    var nutrientRaise = nutritionalRaise.IngredientNutritionalRaises.GetByDomainKey(new EnzymeInclusionRateIngredientNutritionalRaise { IngredientId = ingredientNutritionalRaise.IngredientId }.DomainKey);
                                    if (nutrientRaise == null)
                                    {
                                        nutritionalRaise.IngredientNutritionalRaises!.Add(nutrientRaise = new EnzymeInclusionRateIngredientNutritionalRaise { IngredientId = ingredientNutritionalRaise.IngredientId });
                                    }

                                    if (ingredientNutritionalRaise.AbsoluteRaise.HasValue)
                                    {
                                        // A missing stored value starts at 0; e.g. stored 1.5 plus
                                        // raise 2 with factor 0.5 gives 2.5.
                                        nutrientRaise.AbsoluteRaise = (nutrientRaise.AbsoluteRaise ?? 0) + ingredientNutritionalRaise.AbsoluteRaise.Value * nutritionalRaiseFactor;
                                    }

                                    if (ingredientNutritionalRaise.PercentRaise.HasValue)
                                    {
                                        // Percent raises accumulate the same way and independently
                                        // of absolute raises.
                                        nutrientRaise.PercentRaise = (nutrientRaise.PercentRaise ?? 0) + ingredientNutritionalRaise.PercentRaise.Value * nutritionalRaiseFactor;
                                    }
                                }
                            });
                    }
                }

                // The ingredient is marked as a cocktail only if at least one raise was recorded.
                // In that case, the single-enzyme reference and the enzyme models are cleared.
                if (ingredient.EnzymeInclusionRateNutritionalRaises.Any())
                {
                    ingredient.EnzymeTypeName = BestmixEnzymeType.Cocktail.Name;
                    ingredient.EnzymeInclusionRate = inclusionRate;
                    ingredient.EnzymeUseIngredientId = null;
                    ingredient.EnzymeModels = new IngredientEnzymeModelCollection();
                }
            }
        }
    }

    /// <summary>
    /// Reports whether any other enzyme material in the composition is an NSP protease ingredient
    /// or compound model.
    /// </summary>
    private static (bool usesOtherIngredient, bool usesOtherCompound) DetermineOtherEnzymesUsed(List<(double Amount, MaterialConstraint MaterialConstraint)> enzymeMaterials, MaterialConstraint materialConstraint, EnzymeDiminishingEffectivenessCollection diminishingEffectiveness)
    {
        // With no diminishing-effectiveness entries, the flags could not change any factor, so
        // both are returned false.
        if (diminishingEffectiveness.Any())
        {
            // Check for other nsp protease materials in the composition.
            var otherEnzymeMaterialConstraints = enzymeMaterials
                .Where(x => x.MaterialConstraint != materialConstraint && x.MaterialConstraint.EnzymeModel!.Id != 0)
                .ToList();

            var usesOtherIngredient = otherEnzymeMaterialConstraints.Any(x => x.MaterialConstraint.EnzymeModel!.DomainSubTypeName == BestmixEnzymeModelType.NSPProteaseIngredientEnzymeModel.Name);
            // Compound models are detected here even though UpdateCocktailEnzyme never adds raises
            // for them.
            var usesOtherCompound = otherEnzymeMaterialConstraints.Any(x => x.MaterialConstraint.EnzymeModel!.DomainSubTypeName == BestmixEnzymeModelType.NSPProteaseCompoundEnzymeModel.Name);
            return (usesOtherIngredient, usesOtherCompound);
        }
        else
        {
            return (false, false);
        }
    }
}
