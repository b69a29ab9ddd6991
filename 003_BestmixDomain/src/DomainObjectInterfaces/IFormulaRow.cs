/*
 * Row-level formula data with the framework's save, id and audit contracts plus customer and site
 * ids: price list, constraints, composition, evaporation and reference nutrient settings, blocked
 * flag and batch weight. Only OverlayPrice can be set.
 */
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IFormulaRow: Norrorel.Framework.DomainObjectInterfaces.ICanBeSaved, Norrorel.Framework.DomainObjectInterfaces.IHasId,  Norrorel.Framework.DomainObjectInterfaces.IHasAuditFields, IHasCustomerIdAndSiteId
{
    int? IngredientPricelistId { get; }

    MaterialConstraintCollection MaterialConstraints { get; }
    CompositionValueCollection Composition { get; }
    double? OverlayPrice { get; set; }
    bool OptimizeMinPricePerRefNutr { get; }
    string EvaporationMethodName { get; }
    double? EvaporationTill { get; }
    int? ReferenceNutrientId { get; }
    double? ReferenceNutrientValue { get; }
    bool BlockedRecipe { get; }
    double? BatchWeight { get; }
}
