using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Business.Helpers.Formulas.ConsolidatedCompositions;

/// <summary>
/// Lookup data prepared before building a composition tree. Every sub-recipe and split source
/// product reached must be present in these maps, or the build throws.
/// </summary>
public class ConsolidatedCompositionCalculationData
{
    // Key=ProductId
    // Values=IngredientProductSources defined for the ingredient (each ingredient has one ProductId)
    public Dictionary<int, List<IngredientProductSourceValue>> ProductSourcesForIngredientsToSplit { get; set; }

    /// <summary>
    /// Keyed by typed id and holding both recipes and the products that ingredients are split into.
    /// </summary>
    public Dictionary<NorrorelTypedId, Formula> SubFormulas { get; set; }
}
