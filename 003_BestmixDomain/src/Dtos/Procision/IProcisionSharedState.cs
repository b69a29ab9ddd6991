/*
 * Shared state for a Procision run: the dry-matter id, lookup tables keyed by id, a formula cache
 * and the solver model's optimization type.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.Dtos.Procision;

public interface IProcisionSharedState
{
    int DryMatterId { get; }
    Dictionary<int, ListNutrient> ListNutrientsById { get; }
    /// <summary>
    /// Only these three lookups are settable, so each can be replaced as a whole.
    /// </summary>
    Dictionary<int, NutrientSelectionTable> NutrientSelectionTablesById { get; set; }
    Dictionary<int, ExternalConstraint> ExternalConstraintsById { get; set; }
    Dictionary<int, Nutrient> NutrientsById { get; set; }

    /// <summary>
    /// Production orders and products use ConcurrentDictionary, so several threads can add to them
    /// at once. The plain Dictionary tables do not support concurrent writes.
    /// </summary>
    ConcurrentDictionary<int, ProductionOrder> ProductionOrdersById { get; }
    Dictionary<int, ProductionOrderTemplate> ProductionOrderTemplatesById { get; }
    Dictionary<int, int> PreviousProductionOrderIdByProductionOrderId { get; }
    ConcurrentDictionary<int, Product> ProductsById { get; }
    Dictionary<int, Lot> LotsById { get; }
    ProductionOrdersRelatedData ProductionOrdersRelatedData { get; }
    FormulaCache ProcisionFormulaCache { get; }
    Dictionary<int, Dictionary<int, DeclarationIngredient>> DeclarationIngredientsByIdByDeclarationSetId { get; }
    Dictionary<int, Dictionary<int, DeclarationCategory>> DeclarationCategoriesByIdByDeclarationSetId { get; }
    Dictionary<int, DeclarationSet> DeclarationSetsById { get; }
    Dictionary<int, LayoutComponent> LayoutComponentsById { get; }
    OptimizationType SolverModelOptimizationType { get; }

}
