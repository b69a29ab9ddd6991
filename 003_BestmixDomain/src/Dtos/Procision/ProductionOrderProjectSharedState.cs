/*
 * Holds the in-memory state shared by one production order project. Lookup tables come in through
 * the constructor, per-order dictionaries and caches start empty, and change-tracking objects
 * record what needs recomputing. The OnAfter… hooks keep the approved-or-archived id list and the
 * change tracking in step when orders are added, removed or change approval. Reset empties the
 * project-specific collections, caches and declarations so the same instance can be reloaded, but
 * it keeps the dry matter id and the two constructor-supplied list lookups.
 * EnsureVisualValueRecalculation marks main orders for a fresh consumption pass.
 */
namespace Bestmix.Domain.Dtos.Procision;

using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Procision;

public class ProductionOrderProjectSharedState : IProcisionSharedState
{
    /// <summary>
    /// The two list dictionaries are kept by reference, and Reset never clears them. The formula
    /// cache gets empty dictionaries plus a site hierarchy built once from listSites, and Reset
    /// does not rebuild that hierarchy.
    /// </summary>
    public ProductionOrderProjectSharedState(int dryMatterId, Dictionary<int, ListNutrient> listNutrientsById, Dictionary<int, ListNutrientSelectionTable> listNutrientSelectionTablesById, List<ListSite> listSites)
    {
        this.DryMatterId = dryMatterId;
        this.ListNutrientsById = listNutrientsById;
        this.ListNutrientSelectionTablesById = listNutrientSelectionTablesById;
        // Only the order and product maps are concurrent dictionaries. Every other collection here
        // is a plain Dictionary or HashSet with no locking in this class.
        this.ProductionOrdersById = new ConcurrentDictionary<int, ProductionOrder>();
        this.ProductionOrderTemplatesById = new Dictionary<int, ProductionOrderTemplate>();
        this.PreviousProductionOrderIdByProductionOrderId = new Dictionary<int, int>();
        this.ProductsById = new ConcurrentDictionary<int, Product>();
        this.LotsById = new Dictionary<int, Lot>();
        this.ProductionOrdersRelatedData = new ProductionOrdersRelatedData();
        this.ProductionOrderProjectRelatedData = new ProductionOrderProjectRelatedData();
        this.MaterialsCache = new ProcisionMaterialsCache();
        this.OptimizationResultsByProductionOrderId = new Dictionary<int, ProductionOrderOptimizationResult>();
        this.LotVisualPriceOnProductByLotId = new Dictionary<int, double?>();
        this.ChangeManagement = new ProductionOrderProjectChangeManagement();
        this.ReasonForChange = new AuditTrailReasonForChange();
        this.OnlyExtraMaterialsChangedByProductionOrderId = new Dictionary<int, bool?>();
        // Status starts at Loaded, and Reset puts it back to Loaded.
        this.ProjectOptimizationStatus = BestmixFormulaOptimizationStatus.Loaded;
        this.ProductionOrderIdsWithIgnoredCombinationConstraints = new HashSet<int>();
        this.ProcisionFormulaCache = new FormulaCache(
            ingredientsById: new Dictionary<int, Ingredient>(),
            customerOverlayByCustomerId: new Dictionary<int, Dictionary<int, IngredientCustomerOverlay>>(),
            siteOverlayBySiteId: new Dictionary<int, Dictionary<int, IngredientSiteOverlay>>(),
            siteHierarchyHelper: HierarchyHelper.Create(listSites),
            siteIdForOverlayValuesByCustomerId: new Dictionary<int, int>());
    }

    /// <summary>
    /// The declaration and layout maps are initialised inline but have setters, so Reset clears
    /// whichever instance is assigned at that moment.
    /// </summary>
    public Dictionary<int, Dictionary<int, DeclarationIngredient>> DeclarationIngredientsByIdByDeclarationSetId { get; set; } = new();

    public Dictionary<int, Dictionary<int, DeclarationCategory>> DeclarationCategoriesByIdByDeclarationSetId { get; set; } = new();

    public Dictionary<int, DeclarationSet> DeclarationSetsById { get; set; } = new();

    public Dictionary<int, LayoutComponent> LayoutComponentsById { get; set; } = new();

    public int DryMatterId { get; }

    public Dictionary<int, ListNutrient> ListNutrientsById { get; }

    public Dictionary<int, ListNutrientSelectionTable> ListNutrientSelectionTablesById { get; }

    public ProductionOrderProjectTemplate ProjectTemplate { get; set; }

    /// <summary>
    /// These three maps have no initial value and stay null until assigned. Reset uses ?. on the
    /// selection-table and constraint maps and leaves NutrientsById untouched.
    /// </summary>
    public Dictionary<int, NutrientSelectionTable> NutrientSelectionTablesById { get; set; }

    public Dictionary<int, ExternalConstraint> ExternalConstraintsById { get; set; }

    public Dictionary<int, Nutrient> NutrientsById { get; set; }

    public ConcurrentDictionary<int, ProductionOrder> ProductionOrdersById { get; }

    public Dictionary<int, ProductionOrderTemplate> ProductionOrderTemplatesById { get; }

    public HashSet<int> ProductionOrderIdsWithIgnoredCombinationConstraints { get; set; }

    public Dictionary<int, int> PreviousProductionOrderIdByProductionOrderId { get; }

    public ConcurrentDictionary<int, Product> ProductsById { get; }

    public Dictionary<int, Lot> LotsById { get; }

    public ProductionOrdersRelatedData ProductionOrdersRelatedData { get; }

    public ProductionOrderProjectRelatedData ProductionOrderProjectRelatedData { get; }

    public ProcisionMaterialsCache MaterialsCache { get; }

    public FormulaCache ProcisionFormulaCache { get; }

    /// <summary>
    /// Fixed at Standard; there is no setter.
    /// </summary>
    public OptimizationType SolverModelOptimizationType => OptimizationType.Standard;

    public Dictionary<int, ProductionOrderOptimizationResult> OptimizationResultsByProductionOrderId { get; }

    public Dictionary<int, double?> LotVisualPriceOnProductByLotId { get; }

    public ProductionOrderProjectChangeManagement ChangeManagement { get; }

    /// <summary>
    /// The setter is private, so the instance is fixed after construction, and Reset only nulls its
    /// text.
    /// </summary>
    public AuditTrailReasonForChange ReasonForChange { get; private set; }

    public Dictionary<int, bool?> OnlyExtraMaterialsChangedByProductionOrderId { get; private set; }

    public BestmixFormulaOptimizationStatus ProjectOptimizationStatus { get; set; }

    public void OnAfterProductionOrdersAdded(ProductionOrderProject entity)
    {
        // A null project is ignored. Ids of orders that are archived or approved are appended
        // without clearing first, unlike OnAfterApprovalChanged, which rebuilds the list.
        if (entity is not null)
        {
            this.ProductionOrderProjectRelatedData.ApprovedOrArchivedProductionOrderIds.AddRange(entity.ProductionOrders.Select(x => x.ProductionOrder).Where(x => x.IsArchived || x.IsApproved).Select(x => x.Id));
        }
    }

    public void OnAfterProductionOrdersRemoved(IEnumerable<int> productionOrderIds)
    {
        // For each id, three things are dropped: the order entry, its related data and its
        // changed-orders mark. TryRemove simply returns false for an id that is not in the map.
        foreach (var productionOrderId in productionOrderIds)
        {
            this.ProductionOrdersById.TryRemove(productionOrderId, out _);
            this.ProductionOrderProjectRelatedData.OnAfterProductionOrderRemoved(productionOrderId);
            this.ChangeManagement.ProductionOrderIdsWithChanges.Remove(productionOrderId);
        }
    }

    public void OnAfterApprovalChanged(IEnumerable<int> productionOrderIds)
    {
        // The list is rebuilt from the passed ids only. If orders 1 and 2 were approved and the
        // call passes only [2], the list ends up as [2].
        this.ProductionOrderProjectRelatedData.ApprovedOrArchivedProductionOrderIds.Clear();
        this.ProductionOrderProjectRelatedData.ApprovedOrArchivedProductionOrderIds.AddRange(productionOrderIds.Select(id => this.ProductionOrdersById.GetValueForKey(id)).Where(po => po.IsArchived || po.IsApproved).Select(po => po.Id));

        // Any approval change invalidates the data-for-optimization phase so it is prepared again.
        this.ChangeManagement.ProjectPhase.MakeDirty(ProductionOrderProjectPhase.DataForOptimization);
    }

    public Task Reset()
    {
        this.ProjectOptimizationStatus = BestmixFormulaOptimizationStatus.Loaded;
        this.ProductionOrdersById.Clear();
        this.ProductionOrderTemplatesById.Clear();
        this.ProductsById.Clear();
        this.PreviousProductionOrderIdByProductionOrderId.Clear();
        this.LotsById.Clear();
        this.NutrientSelectionTablesById?.Clear();
        this.ExternalConstraintsById?.Clear();
        this.ProductionOrdersRelatedData.Reset();
        this.ProductionOrderProjectRelatedData.Reset();
        this.MaterialsCache.ResetMaterials();
        this.OptimizationResultsByProductionOrderId.Clear();
        this.LotVisualPriceOnProductByLotId.Clear();
        this.ChangeManagement.Reset();
        this.ReasonForChange.ReasonForChange = null;
        this.OnlyExtraMaterialsChangedByProductionOrderId.Clear();
        this.ProductionOrderIdsWithIgnoredCombinationConstraints.Clear();

        // The formula cache property is get-only, so its dictionaries are cleared one by one
        // instead of the cache being replaced.
        this.ProcisionFormulaCache.IngredientsById.Clear();
        this.ProcisionFormulaCache.CustomerOverlayByCustomerId.Clear();
        this.ProcisionFormulaCache.SiteOverlayBySiteId.Clear();
        this.ProcisionFormulaCache.SiteIdForOverlayValuesByCustomerId.Clear();

        this.DeclarationIngredientsByIdByDeclarationSetId.Clear();
        this.DeclarationCategoriesByIdByDeclarationSetId.Clear();
        this.DeclarationSetsById.Clear();
        this.LayoutComponentsById.Clear();

        return Task.CompletedTask;
    }

    public void EnsureVisualValueRecalculation()
    {
        // Only main orders are touched, and nothing is recalculated here. Marking the Consumption
        // phase dirty leaves the recomputation to whatever processes dirty phases.
        this.ProductionOrdersById.Values.Where(po => po.IsMain).ForEach(po =>
        {
            po.InitializationPhase.MakeDirty(ProductionOrderInitializationPhase.Consumption);
        });
    }
}
