/*
 * Holds the data that one production-order optimization works on. Preloaded orders, products,
 * lots, templates and nutrient tables sit in id-keyed dictionaries, alongside per-order material
 * trees, snapshots and change tracking. UpdateFields selects the current order by copying its id,
 * its previous order id, its product id and its template id into private fields. The shortcut
 * properties then read those ids back out of the dictionaries. Until UpdateFields runs, and again
 * after Reset, every shortcut throws InvalidOperationException, so the dictionaries must be filled
 * first, then UpdateFields called, then the shortcuts read.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.Dtos.Procision;

public sealed class ProductionOrderSharedState(int dryMatterId, Dictionary<int, ListNutrient> listNutrientsById)
    : IProcisionSharedState
{
    /// <summary>
    /// Set only by UpdateFields and cleared by ResetFields; EnsureSharedState checks it before any
    /// shortcut reads the ids below.
    /// </summary>
    private bool _isInitialized;

    private int _mainProductionOrderId;

    /// <summary>
    /// Zero means the current order has no previous order, and PreviousProductionOrder then returns
    /// null instead of looking up key 0.
    /// </summary>
    private int _previousProductionOrderId;

    private int _mainProductId;

    private int _templateId;

    public Dictionary<int, Dictionary<int, DeclarationIngredient>> DeclarationIngredientsByIdByDeclarationSetId { get; set; } = new();

    public Dictionary<int, Dictionary<int, DeclarationCategory>> DeclarationCategoriesByIdByDeclarationSetId { get; set; } = new();

    public Dictionary<int, DeclarationSet> DeclarationSetsById { get; set; } = new();

    public Dictionary<int, LayoutComponent> LayoutComponentsById { get; set; } = new();

    public ProductionOrderChangeManagement ChangeManagement { get; private set; } = new();

    public AuditTrailReasonForChange ReasonForChange { get; private set; } = new();

    #region Entity Shortcut

    public ProductionOrderTemplate Template
    {
        get
        {
            EnsureSharedState();

            return ProductionOrderTemplatesById[_templateId];
        }
    }

    public ProductionOrder ProductionOrder
    {
        get
        {
            EnsureSharedState();

            return ProductionOrdersById[_mainProductionOrderId];
        }
    }

    public Product Product
    {
        get
        {
            EnsureSharedState();

            return ProductsById[_mainProductId];
        }
    }

    public ProductionOrder PreviousProductionOrder
    {
        get
        {
            EnsureSharedState();

            // Example: if PreviousProductionOrderIdByProductionOrderId maps 12 to 7, selecting
            // order 12 makes this return order 7 from ProductionOrdersById.
            if (_previousProductionOrderId != 0)
            {
                return ProductionOrdersById[_previousProductionOrderId];
            }

            return null;
        }
    }

    public List<int> LotIds
    {
        get
        {
            EnsureSharedState();

            // Builds a new list on every read, so changing the returned list does not touch
            // LotsById.
            return LotsById.Keys.ToList();
        }
    }

    public MaterialTree MaterialTree
    {
        get
        {
            EnsureSharedState();

            // The dictionary indexer throws KeyNotFoundException if no material tree has been
            // stored for the current main order.
            return ProductionOrdersRelatedData.MaterialTreeByMainProductionOrderId[_mainProductionOrderId];
        }
    }

    public Dictionary<int, ProductionOrderMaterialNodeData> ProductionOrderDataByNodeId
    {
        get
        {
            EnsureSharedState();

            return ProductionOrdersRelatedData.ProductionOrderDataByNodeIdByMainProductionOrderId[_mainProductionOrderId];
        }
    }

    #endregion

    #region Preload

    /// <summary>
    /// Given at construction and left untouched by Reset, like ListNutrientsById.
    /// </summary>
    public int DryMatterId { get; } = dryMatterId;

    public Dictionary<int, ListNutrient> ListNutrientsById { get; } = listNutrientsById;

    /// <summary>
    /// These three dictionaries have no initializer and stay null until assigned. Reset clears the
    /// first two only through a null check and leaves NutrientsById as it is.
    /// </summary>
    public Dictionary<int, NutrientSelectionTable> NutrientSelectionTablesById { get; set; }

    public Dictionary<int, ExternalConstraint> ExternalConstraintsById { get; set; }

    public Dictionary<int, Nutrient> NutrientsById { get; set; }

    /// <summary>
    /// ProductionOrdersById and ProductsById are concurrent dictionaries, while the other preload
    /// maps are plain dictionaries.
    /// </summary>
    public ConcurrentDictionary<int, ProductionOrder> ProductionOrdersById { get; } = new ();

    public Dictionary<int, ProductionOrderTemplate> ProductionOrderTemplatesById { get; } = new ();
    public Dictionary<int, ProductMasterTemplate> LinkedProductMasterTemplatesById { get; } = new ();

    public Dictionary<int, int> PreviousProductionOrderIdByProductionOrderId { get; } = new ();

    public ConcurrentDictionary<int, Product> ProductsById { get; } = new ();

    public Dictionary<int, Lot> LotsById { get; } = new ();

    public FormulaCache ProcisionFormulaCache { get; set; }

    #endregion
    
    public ProductionOrdersRelatedData ProductionOrdersRelatedData { get; set; } = new();

    public ProductionOrderSnapshots Snapshots { get; private set; } = new();

    public Enums.OptimizationType SolverModelOptimizationType
    {
        get
        {
            // Always Standard, whatever the state holds.
            return Enums.OptimizationType.Standard;
        }
    }

    /// <summary>
    /// Must run after ProductionOrdersById holds entityId, because the order is read straight away
    /// for its product and template ids.
    /// </summary>
    public void UpdateFields(int entityId)
    {
        _mainProductionOrderId = entityId;

        _previousProductionOrderId = PreviousProductionOrderIdByProductionOrderId.GetValueForKey(_mainProductionOrderId);

        var productionOrder = ProductionOrdersById.GetValueForKey(_mainProductionOrderId);

        _mainProductId = productionOrder.ProductId;

        _templateId = productionOrder.TemplateId;

        // Set last, so the flag is raised only after all four ids have been read.
        _isInitialized = true;
    }

    private void ResetFields()
    {
        _isInitialized = false;

        _mainProductionOrderId = 0;
        _previousProductionOrderId = 0;
        _mainProductId = 0;
        _templateId = 0;
    }

    private void EnsureSharedState()
    {
        if (!_isInitialized)
        {
            throw new InvalidOperationException("Production order shared state has not been initialized");
        }
    }

    /// <summary>
    /// Returns the state to uninitialized and empties the per-run data. DryMatterId,
    /// ListNutrientsById, NutrientsById, the declaration and layout dictionaries and
    /// ReasonForChange are kept.
    /// </summary>
    public void Reset()
    {
        ResetFields();

        ChangeManagement.Reset();

        ProductionOrdersById.Clear();

        ProductionOrderTemplatesById.Clear();

        LinkedProductMasterTemplatesById.Clear();

        PreviousProductionOrderIdByProductionOrderId.Clear();

        ProductsById.Clear();
        LotsById.Clear();

        NutrientSelectionTablesById?.Clear();

        ExternalConstraintsById?.Clear();

        ProcisionFormulaCache = null;

        // Also drops the material trees, unlike ProductionOrdersRelatedData.Clear.
        ProductionOrdersRelatedData.Reset();

        // Replaced with a new instance rather than emptied, so any reference taken to the old
        // snapshots keeps its lists.
        Snapshots = new ProductionOrderSnapshots();
    }
}
