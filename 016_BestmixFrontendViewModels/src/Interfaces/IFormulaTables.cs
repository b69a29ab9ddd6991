/*
 * Three matching contracts. Each exposes a settable allergen, claim or nutrient selection table
 * together with a flag saying whether that table is mandatory; the nutrient flag is named
 * MandatoryNST.
 */
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Interfaces;

public interface IHasAllergenSelectionTable
{
    ListAllergenSelectionTable AllergenSelectionTable { get; set; }

    bool MandatoryAllergenSelectionTable { get; set; }
}

public interface IHasClaimSelectionTable
{
    ListClaimSelectionTable ClaimSelectionTable { get; set; }

    bool MandatoryClaimSelectionTable { get; set; }
}

public interface IHasNutrientSelectionTable
{
    ListNutrientSelectionTable NutrientSelectionTable { get; set; }

    bool MandatoryNST { get; set; }
}
