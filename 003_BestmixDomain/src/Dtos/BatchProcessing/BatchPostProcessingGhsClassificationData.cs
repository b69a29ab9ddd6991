/*
 * Carries three cross-reference tables and a set of ingredient ids; none is initialized here, so a
 * caller must assign each before use.
 */
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.Dtos.BatchProcessing;

public class BatchPostProcessingGhsClassificationData
{
    public CrossReferenceTable GhsClassificationFormulaRelationTable { get; set; } = null!;

    public CrossReferenceTable GhsClassificationIngredientRelationTable { get; set; } = null!;

    public CrossReferenceTable GhsClassificationLanguageRelationTable { get; set; } = null!;

    public HashSet<int> IngredientWithCasValueIds { get; set; } = null!;
}
