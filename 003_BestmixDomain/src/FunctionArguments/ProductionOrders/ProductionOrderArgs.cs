/*
 * Argument and result objects passed into and returned from production-order functions, each a
 * CustomFunctionArgument that carries ids, flags and row collections but no behaviour. Most are
 * filled once through a constructor and expose get-only properties. A few have setters or init
 * accessors so callers or a serializer can fill them later. Where a result holds an enum-like
 * value, it stores only the name string and resolves it on each read through GetByName in a
 * JsonIgnore property, so Newtonsoft.Json writes only the name. Some constructors reject null
 * collections with ArgumentNullException, while others store whatever they receive.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.FunctionArguments.ProductionOrders;

/// <summary>
/// This has no constructor, so FolderIdFilter is 0 until a caller assigns it.
/// </summary>
public class CustomCacheListProductionOrdersArg : CustomFunctionArgument
{
    public int FolderIdFilter { get; set; }
}

/// <summary>
/// Returns two row-model lists together; the constructor stores both references as given, with no
/// null check.
/// </summary>
public class GetIncludedProcisionRowModelsResult : CustomFunctionArgument
{
    public GetIncludedProcisionRowModelsResult(List<ProductionOrderRowModel> productionOrders, List<ProductRowModel> products)
    {
        this.ProductionOrders = productionOrders;
        this.Products = products;
    }

    /// <summary>
    /// Will contain main also
    /// Only ProductionOrderRowModel specific properties will be filled otherwise
    /// </summary>
    public List<ProductionOrderRowModel> ProductionOrders { get; }

    /// <summary>
    /// Will contain main also
    /// Only ProductRowModel specific properties will be filled otherwise
    /// </summary>
    public List<ProductRowModel> Products { get; }
}

/// <summary>
/// WithArchivedLots defaults to true, so archived lots are requested unless a caller passes false
/// explicitly.
/// </summary>
public class GetLotsForMaterialsArg : CustomFunctionArgument
{
    /// <summary>
    /// Needed to fetch exact type lots
    /// </summary>
    public GetLotsForMaterialsArg(List<NorrorelTypedId> materialTypedIds, int siteId, bool withArchivedLots = true)
    {
        this.MaterialTypedIds = materialTypedIds;
        this.SiteId = siteId;
        this.WithArchivedLots = withArchivedLots;
    }

    public List<NorrorelTypedId> MaterialTypedIds { get; set; }
    public int SiteId { get; set; }
    public bool WithArchivedLots { get; set; }
}

/// <summary>
/// This has the same shape as GetIncludedProcisionRowModelsResult: two row-model lists stored as
/// given, with no null check.
/// </summary>
public class ProcisionGetTraversalRowModelsResult : CustomFunctionArgument
{
    public ProcisionGetTraversalRowModelsResult(List<ProductionOrderRowModel> productionOrders, List<ProductRowModel> products)
    {
        this.ProductionOrders = productionOrders;
        this.Products = products;
    }

    public List<ProductionOrderRowModel> ProductionOrders { get; }
    public List<ProductRowModel> Products { get; }
}

public class ProductionOrderAddIngredientsArg : CustomFunctionArgument
{
    /// <summary>
    /// Intended for actual add from the production order
    /// </summary>
    public ProductionOrderAddIngredientsArg(List<int> ingredientIds, string defaultConstraintTypeName)
    {
        // Both inputs are required, and a null list or name throws ArgumentNullException, so a
        // constructed instance never holds null in either property.
        this.IngredientIds = ingredientIds ?? throw new ArgumentNullException(nameof(ingredientIds));
        this.DefaultConstraintTypeName = defaultConstraintTypeName ?? throw new ArgumentNullException(nameof(defaultConstraintTypeName));
    }

    public List<int> IngredientIds { get; }

    public string DefaultConstraintTypeName { get; }
}

public class ProductionOrderAddRejectedMaterialsArg : CustomFunctionArgument
{
    public ProductionOrderAddRejectedMaterialsArg(int productId, bool useProductCompositionAsConstraints, bool syncSharedState, HashSet<int>? productionOrderIds = null)
    {
        this.ProductId = productId;
        this.UseProductCompositionAsConstraints = useProductCompositionAsConstraints;
        this.SyncSharedState = syncSharedState;
        // A null set is replaced by an empty HashSet, so omitting the argument and passing an
        // empty set mean the same thing, and consumers can test Count instead of null.
        this.ProductionOrderIds = productionOrderIds ?? new HashSet<int>();
    }

    public int ProductId { get; }

    /// <summary>
    /// Important that it is explicit passed as an parameter and not handled as a state
    /// (As this can be changed by a user on the spot and it is awkward to save state on client)
    /// </summary>
    public bool UseProductCompositionAsConstraints { get; }

    /// <summary>
    /// If true we sync the output arg for instance to include removed production orders
    /// </summary>
    public bool SyncSharedState { get; }

    /// <summary>
    /// If provided we narrow the selection down to included production orders only (including main)
    /// </summary>
    public HashSet<int> ProductionOrderIds { get; }
}

public class ProductionOrderApplyConstraintsFromProductArg : CustomFunctionArgument
{
    public ProductionOrderApplyConstraintsFromProductArg(int productId, bool useProductCompositionAsConstraints, List<int> previousIncludedProductionOrderIds)
    {
        ProductId = productId;
        UseProductCompositionAsConstraints = useProductCompositionAsConstraints;
        // This is stored as given with no null check, unlike
        // ProductionOrderAddRejectedMaterialsArg, which turns a null set into an empty one.
        PreviousIncludedProductionOrderIds = previousIncludedProductionOrderIds;
    }

    public int ProductId { get; }

    /// <summary>
    /// Important that it is explicit passed as an parameter and not handled as a state
    /// (As this can be changed by a user on the spot and it is awkward to save state on client)
    /// </summary>
    public bool UseProductCompositionAsConstraints { get; }

    /// <summary>
    /// If provided we execute a sync operation. If empty we collect all included production orders for the main and re-sync all that is included
    /// </summary>
    public List<int> PreviousIncludedProductionOrderIds { get; }
}

/// <summary>
/// This is the outcome of applying product constraints to one production order. An error is
/// represented only by a token name, and a null name means no error.
/// </summary>
public class ProductionOrderApplyConstraintsFromProductResult : CustomFunctionArgument
{
    /// <summary>
    /// Newtonsoft.Json calls this constructor when deserializing, matching its parameters to the
    /// ProductionOrderId and ErrorTokenName values by name; that is how these get-only properties
    /// are restored.
    /// </summary>
    [JsonConstructor]
    public ProductionOrderApplyConstraintsFromProductResult(int productionOrderId, string? errorTokenName)
    {
        ProductionOrderId = productionOrderId;
        ErrorTokenName = errorTokenName;
    }

    /// <summary>
    /// This is the success constructor: ErrorTokenName stays null, so HasError is false.
    /// </summary>
    public ProductionOrderApplyConstraintsFromProductResult(int productionOrderId)
    {
        ProductionOrderId = productionOrderId;
        ErrorTokenName = null;
    }

    public int ProductionOrderId { get; }

    /// <summary>
    /// Neither constructor fills this, so it stays null until a caller assigns it through the
    /// setter.
    /// </summary>
    public List<ProductionOrder>? IncludedProductionOrders { get; set; }

    /// <summary>
    /// This is derived from ErrorTokenName on every read and excluded from JSON, so it is never
    /// stored separately from the name.
    /// </summary>
    [JsonIgnore]
    public bool HasError => ErrorTokenName != null;

    public string? ErrorTokenName { get; }

    /// <summary>
    /// The token is looked up by name each time this is read, so only the string crosses
    /// serialization.
    /// </summary>
    [JsonIgnore]
    public NorrorelTranslateToken? Error => NorrorelTranslateToken.GetByName(ErrorTokenName);
}

public class ProductionOrderApprovalArg : CustomFunctionArgument
{
    /// <summary>
    /// This carries the whole ProductionOrder object rather than its id, together with the Approve
    /// flag.
    /// </summary>
    public ProductionOrderApprovalArg(bool approve, ProductionOrder productionOrder)
    {
        Approve = approve;
        ProductionOrder = productionOrder;
    }

    public bool Approve { get; }

    public ProductionOrder ProductionOrder { get; }
}


public class ProductionOrderApprovalResult : CustomFunctionArgument
{
    /// <summary>
    /// Every value is fixed here. ApprovedOn and ApprovedBy are nullable, and the four flags are
    /// reported independently of each other.
    /// </summary>
    public ProductionOrderApprovalResult(GenericSaveData genericSaveData, DateTime? approvedOn, string? approvedBy, bool insufficientPermissionsProductionOrders, bool insufficientPermissionsLots, bool lotsHaveInsufficientAvailableAmounts, bool approvalChanged)
    {
        GenericSaveData = genericSaveData;
        ApprovedOn = approvedOn;
        ApprovedBy = approvedBy;
        InsufficientPermissionsProductionOrders = insufficientPermissionsProductionOrders;
        InsufficientPermissionsLots = insufficientPermissionsLots;
        LotsHaveInsufficientAvailableAmounts = lotsHaveInsufficientAvailableAmounts;
        ApprovalChanged = approvalChanged;
    }

    public GenericSaveData GenericSaveData { get; }
    public DateTime? ApprovedOn { get; }
    public string? ApprovedBy { get; }
    public bool InsufficientPermissionsProductionOrders { get; }
    public bool InsufficientPermissionsLots { get; }
    public bool LotsHaveInsufficientAvailableAmounts { get; }
    public bool ApprovalChanged { get; }
}

public class ProductionOrderBuildAnalysisRowsArg : CustomFunctionArgument
{
    /// <summary>
    /// This only says whether earlier production-order analysis should be recalculated; it names no
    /// target order, so that comes from elsewhere in the call.
    /// </summary>
    public ProductionOrderBuildAnalysisRowsArg(bool recalculatePreviousPoAnalysis)
    {
        RecalculatePreviousPoAnalysis = recalculatePreviousPoAnalysis;
    }

    public bool RecalculatePreviousPoAnalysis { get; }
}
public class ProductionOrderBuildCompositionRowsResult : CustomFunctionArgument
{
    /// <summary>
    /// Both collections are required and null-checked. CompositionLotRows alone has a public
    /// setter, so it can later be replaced without passing through that check.
    /// </summary>
    public ProductionOrderBuildCompositionRowsResult(ProductionOrderLotCompositionRowCollection compositionLotRows, ProductionOrderMaterialCompositionRowCollection compositionMaterialRows)
    {
        CompositionLotRows = compositionLotRows ?? throw new ArgumentNullException(nameof(compositionLotRows));
        CompositionMaterialRows = compositionMaterialRows ?? throw new ArgumentNullException(nameof(compositionMaterialRows));
    }

    public ProductionOrderLotCompositionRowCollection CompositionLotRows { get; set; }
    public ProductionOrderMaterialCompositionRowCollection CompositionMaterialRows { get; }
}

public class ProductionOrderBuildConsolidatedCompositionRowsResult : CustomFunctionArgument
{
    public ProductionOrderBuildConsolidatedCompositionRowsResult(ProductionOrderConsolidatedMaterialCompositionRowCollection consolidatedCompositionMaterialRows)
    {
        // A null collection throws ArgumentNullException, so ConsolidatedCompositionMaterialRows
        // is never null after construction.
        ConsolidatedCompositionMaterialRows = consolidatedCompositionMaterialRows ?? throw new ArgumentNullException(nameof(consolidatedCompositionMaterialRows));
    }
    public ProductionOrderConsolidatedMaterialCompositionRowCollection ConsolidatedCompositionMaterialRows { get; }
}

public class ProductionOrderBuildDeclarationListIngredientsArg : CustomFunctionArgument
{
    public ProductionOrderBuildDeclarationListIngredientsArg(int labelDefinitionId, int declarationSetId, int layoutComponentId)
    {
        LabelDefinitionId = labelDefinitionId;
        DeclarationSetId = declarationSetId;
        LayoutComponentId = layoutComponentId;
    }

    public int LabelDefinitionId { get; }
    public int DeclarationSetId { get; }
    public int LayoutComponentId { get; }
}

public class ProductionOrderBuildDeclarationListIngredientsResult : CustomFunctionArgument
{
    /// <summary>
    /// Only Rows is null-checked, and Total may be null. IsUseForOptimizationChecked is the one
    /// member with a setter, so it can be changed after construction.
    /// </summary>
    public ProductionOrderBuildDeclarationListIngredientsResult(ProductionOrderDeclarationListIngredientsRowCollection rows, int numberOfPriorities, bool isUseForOptimizationChecked, bool recalculateToHundred, double? total)
    {
        Rows = rows ?? throw new ArgumentNullException(nameof(rows));
        NumberOfPriorities = numberOfPriorities;
        IsUseForOptimizationChecked = isUseForOptimizationChecked;
        RecalculateToHundred = recalculateToHundred;
        Total = total;
    }

    public ProductionOrderDeclarationListIngredientsRowCollection Rows { get; }
    public int NumberOfPriorities { get; }
    public bool IsUseForOptimizationChecked { get; set; }
    public bool RecalculateToHundred { get; }
    public double? Total { get; }
}

public class ProductionOrderBuildLotRowsForParentProductionOrderArg : CustomFunctionArgument
{
    /// <summary>
    /// The parent is identified both by production order id and by node id. The matching result
    /// returns the lot rows along with the parent ProductionOrder object.
    /// </summary>
    public ProductionOrderBuildLotRowsForParentProductionOrderArg(int parentProductionOrderId, int parentNodeId)
    {
        ParentProductionOrderId = parentProductionOrderId;
        ParentNodeId = parentNodeId;
    }

    public int ParentProductionOrderId { get; }
    public int ParentNodeId { get; }
}

public class ProductionOrderBuildLotRowsForParentProductionOrderResult : CustomFunctionArgument
{
    public ProductionOrderBuildLotRowsForParentProductionOrderResult(ProductionOrderLotCompositionRowCollection compositionLotRows, ProductionOrder parentProductionOrder)
    {
        CompositionLotRows = compositionLotRows;
        ParentProductionOrder = parentProductionOrder;
    }

    public ProductionOrderLotCompositionRowCollection CompositionLotRows { get; }
    public ProductionOrder ParentProductionOrder { get; }
}

public class ProductionOrderBuildSnapshotComparisonAnalysisRowsArg : CustomFunctionArgument
{
    public ProductionOrderBuildSnapshotComparisonAnalysisRowsArg(String valueOptionName)
    {
        this.ValueOptionName = valueOptionName;
    }
    public String ValueOptionName { get; }
}

public class ProductionOrderBuildSnapshotComparisonCompositionRowsArg : CustomFunctionArgument
{
    /// <summary>
    /// The option and value type are passed as names, and the decimal counts as plain ints. Nothing
    /// here validates them, so an unknown name or a negative count reaches the consumer unchanged.
    /// </summary>
    public ProductionOrderBuildSnapshotComparisonCompositionRowsArg(string valueOptionName, string compositionValueTypeName, bool showPrices, int compositionDecimals, int priceDecimals)
    {
        ValueOptionName = valueOptionName;
        CompositionValueTypeName = compositionValueTypeName;
        ShowPrices = showPrices;
        CompositionDecimals = compositionDecimals;
        PriceDecimals = priceDecimals;
    }
    public string ValueOptionName { get; }
    public string CompositionValueTypeName { get; }
    public bool ShowPrices { get; }
    public int CompositionDecimals { get; }
    public int PriceDecimals { get; }
}

public class ProductionOrderBuildSnapshotComparisonParameterValueRowsArg : CustomFunctionArgument
{
    public ProductionOrderBuildSnapshotComparisonParameterValueRowsArg(string valueOptionName)
    {
        ValueOptionName = valueOptionName;
    }

    public string ValueOptionName { get; }
}

public class ProductionOrderCreateIncludedProductionOrdersForProductionOrderArg : CustomFunctionArgument
{
    /// <summary>
    /// The main production order is identified by its code and linked product id, alongside
    /// template, folder, site and customer ids. Everything is fixed at construction and nothing is
    /// null-checked.
    /// </summary>
    public ProductionOrderCreateIncludedProductionOrdersForProductionOrderArg(string mainProductionOrderCode, int mainLinkedProductId, string domainSubTypeName,
        int templateId, int folderId, int siteId, int customerId, bool useProductCompositionAsConstraints,
        List<int> previousIncludedProductionOrderIds)
    {
        this.MainProductionOrderCode = mainProductionOrderCode;
        this.MainLinkedProductId = mainLinkedProductId;
        this.DomainSubTypeName = domainSubTypeName;
        this.TemplateId = templateId;
        this.FolderId = folderId;
        this.SiteId = siteId;
        this.CustomerId = customerId;
        this.UseProductCompositionAsConstraints = useProductCompositionAsConstraints;
        this.PreviousIncludedProductionOrderIds = previousIncludedProductionOrderIds;
    }

    public String MainProductionOrderCode { get; }
    public Int32 MainLinkedProductId { get; }
    public String DomainSubTypeName { get; }
    public Int32 TemplateId { get; }
    public Int32 FolderId { get; }
    public Int32 SiteId { get; }
    public Int32 CustomerId { get; }
    public Boolean UseProductCompositionAsConstraints { get; }
    public List<Int32> PreviousIncludedProductionOrderIds { get; }
}

public class ProductionOrderCreateIncludedProductionOrdersForProductionOrderResult : CustomFunctionArgument
{
    /// <summary>
    /// Deserialization goes through this constructor. The mapping is held as an array of
    /// KeyValuePair rather than a Dictionary, so Newtonsoft.Json writes each composite key as a
    /// full object instead of converting it to a string property name. Each value is nullable, so a
    /// key can be present without a production order.
    /// </summary>
    [JsonConstructor]
    public ProductionOrderCreateIncludedProductionOrdersForProductionOrderResult(KeyValuePair<ProductionOrderWithProductKey, ProductionOrder?>[] includedProductionOrderByParentAndProduct, Product mainLinkedProduct, string? errorTokenName)
    {
        IncludedProductionOrderByParentAndProduct = includedProductionOrderByParentAndProduct;
        MainLinkedProduct = mainLinkedProduct;
        ErrorTokenName = errorTokenName;
    }

    public KeyValuePair<ProductionOrderWithProductKey, ProductionOrder?>[] IncludedProductionOrderByParentAndProduct { get; }
    public Product MainLinkedProduct { get; }
    public string? ErrorTokenName { get; }
}

public class ProductionOrderDeleteIncludedProductionOrdersArg : CustomFunctionArgument
{
    /// <summary>
    /// The parameter productionOrderIds ends up in IncludedProductionOrderIds, which also has a
    /// public setter.
    /// </summary>
    public ProductionOrderDeleteIncludedProductionOrdersArg(List<Int32> productionOrderIds)
    {
        this.IncludedProductionOrderIds = productionOrderIds;
    }

    public List<Int32> IncludedProductionOrderIds { get; set; }
}

public class ProductionOrderExecuteEquationArg : CustomFunctionArgument
{
    /// <summary>
    /// The parameterless constructor leaves both ids at 0, so an instance can be created empty and
    /// filled through the setters.
    /// </summary>
    public ProductionOrderExecuteEquationArg() { }
    public ProductionOrderExecuteEquationArg(int equationId, int productionOrderId)
    {
        EquationId = equationId;
        ProductionOrderId = productionOrderId;
    }

    public int EquationId { get; set; }
    public int ProductionOrderId { get; set; }
}

public class ProductionOrderFetchDataForAddedIngredientsArg : CustomFunctionArgument
{
    /// <summary>
    /// CustomerWithSiteKey can be replaced after construction, while IngredientIds is fixed.
    /// Neither is null-checked.
    /// </summary>
    public ProductionOrderFetchDataForAddedIngredientsArg(CustomerWithSiteKey customerWithSiteKey, List<int> ingredientIds)
    {
        CustomerWithSiteKey = customerWithSiteKey;
        IngredientIds = ingredientIds;
    }

    public CustomerWithSiteKey CustomerWithSiteKey { get; set; }
    public List<int> IngredientIds { get; }
}


public class ProductionOrderInitializeLinkedProductForIncludeArg : CustomFunctionArgument
{
    public ProductionOrderInitializeLinkedProductForIncludeArg(Int32 productionOrderId)
    {
        this.ProductionOrderId = productionOrderId;
    }

    public Int32 ProductionOrderId { get; }
}

public class ProductionOrderInitializeOnClientArg : CustomFunctionArgument
{
    /// <summary>
    /// productHasChanged defaults to false when omitted.
    /// </summary>
    public ProductionOrderInitializeOnClientArg(Int32 entityId, Boolean productHasChanged = false)
    {
        this.EntityId = entityId;
        this.ProductHasChanged = productHasChanged;
    }

    public Int32 EntityId { get; }
    public Boolean ProductHasChanged { get; }
}

/// <summary>
/// The two flags use init accessors, so they can only be set in an object initializer next to the
/// constructor call. Both default to false when not set.
/// </summary>
public sealed class ProductionOrderInitializeOnClientResult : CustomFunctionArgument
{
    public ProductionOrderInitializeOnClientResult(List<int> linkedLotIds)
    {
        this.LinkedLotIds = linkedLotIds;
    }

    public List<Int32> LinkedLotIds { get; }

    public Boolean InsufficientPermissionsOnLots { get; init; }

    public Boolean InvalidQuantity { get; init; }
}

public class ProductionOrderMoveLotsInCompositionArg : CustomFunctionArgument
{
    /// <summary>
    /// One InsertionSequence value is given for the whole list of moved lots, together with the id
    /// of the parent production order that owns the composition.
    /// </summary>
    public ProductionOrderMoveLotsInCompositionArg(Int32 parentProductionOrderId,
        List<Int32> movedLotIds, Int32 insertionSequence)
    {
        this.ParentProductionOrderId = parentProductionOrderId;
        this.MovedLotIds = movedLotIds;
        this.InsertionSequence = insertionSequence;
    }

    public Int32 ParentProductionOrderId { get; }
    public List<Int32> MovedLotIds { get; }
    public Int32 InsertionSequence { get; }
}

public class ProductionOrderOptimizeArg : CustomFunctionArgument
{
    public ProductionOrderOptimizeArg(SolverKind solverKind, List<ProductionRule> productionRules, SubOptimal subOptimal, List<FormulaNoRelaxConstraint>? formulaNoRelaxConstraints = null, Boolean ignoreCombinationConstraint = false)
    {
        this.SolverKind = solverKind;
        // Only ProductionRules is required. FormulaNoRelaxConstraints stays null when omitted, and
        // the ignore flag defaults to false; it is stored in the plural-named
        // IgnoreCombinationConstraints, which stays settable.
        this.ProductionRules = productionRules ?? throw new ArgumentNullException(nameof(productionRules));
        this.SubOptimal = subOptimal;
        this.FormulaNoRelaxConstraints = formulaNoRelaxConstraints;
        this.IgnoreCombinationConstraints = ignoreCombinationConstraint;
    }

    public SolverKind SolverKind { get; }
    public List<ProductionRule> ProductionRules { get; }
    public SubOptimal SubOptimal { get; }
    public List<FormulaNoRelaxConstraint>? FormulaNoRelaxConstraints { get; }
    public Boolean IgnoreCombinationConstraints { get; set; }
}

public class ProductionOrderOptimizeResult : CustomFunctionArgument
{
    /// <summary>
    /// The default result has a null status name and empty unavailable-material and infeasible-row
    /// lists. With its public setters, Newtonsoft.Json can build it and then fill it.
    /// </summary>
    public ProductionOrderOptimizeResult()
        : this(optimizationStatusName: null, new List<ProductionOrderReportUnavailableMaterialsResult>(), new List<FormulaInfeasibleConstraintRow>())
    {

    }

    /// <summary>
    /// Only the status Name is kept, via the private constructor, so passing a null status stores a
    /// null name.
    /// </summary>
    public ProductionOrderOptimizeResult(BestmixFormulaOptimizationStatus? optimizationStatus, List<ProductionOrderReportUnavailableMaterialsResult> unavailableMaterials, List<FormulaInfeasibleConstraintRow> productionOrderInfeasibleConstraintRows)
        : this(optimizationStatusName: optimizationStatus?.Name, unavailableMaterials, productionOrderInfeasibleConstraintRows)
    {

    }

    /// <summary>
    /// Both public constructors route through here. Only the unavailable-materials list is
    /// null-checked, so the infeasible-row list may be null, which matches its nullable property
    /// type.
    /// </summary>
    private ProductionOrderOptimizeResult(string? optimizationStatusName, List<ProductionOrderReportUnavailableMaterialsResult> unavailableMaterials, List<FormulaInfeasibleConstraintRow> productionOrderInfeasibleConstraintRows)
    {
        OptimizationStatusName = optimizationStatusName;
        ReportedUnavailableMaterials = unavailableMaterials ?? throw new ArgumentNullException(nameof(unavailableMaterials));
        ProductionOrderInfeasibleConstraintRows = productionOrderInfeasibleConstraintRows;
    }

    /// <summary>
    /// This is true when OptimizationStatus resolves to null, meaning the stored name yields no
    /// status from GetByName. It is recomputed on each read and not serialized.
    /// </summary>
    [JsonIgnore]
    public bool ValidationErrors => OptimizationStatus == null;
    /// <summary>
    /// Only this name is serialized. Because it has a public setter, OptimizationStatus and
    /// ValidationErrors follow any later change to it.
    /// </summary>
    public string? OptimizationStatusName { get; set; }

    [JsonIgnore]
    public BestmixFormulaOptimizationStatus? OptimizationStatus => BestmixFormulaOptimizationStatus.GetByName(OptimizationStatusName);

    public List<ProductionOrderReportUnavailableMaterialsResult> ReportedUnavailableMaterials { get; set; }

    public List<FormulaInfeasibleConstraintRow>? ProductionOrderInfeasibleConstraintRows { get; set; }
}

public class ProductionOrderRemoveIngredientsArg : CustomFunctionArgument
{
    public ProductionOrderRemoveIngredientsArg(List<int> ingredientIds)
    {
        // A null list throws ArgumentNullException, so IngredientIds is never null.
        IngredientIds = ingredientIds ?? throw new ArgumentNullException(nameof(ingredientIds));
    }

    public List<int> IngredientIds { get; }
}

public class ProductionOrderSaveEntityArg : CustomFunctionArgument
{
    public ProductionOrderSaveEntityArg(ProductionOrder productionOrder, List<ProductionOrder> includedProductionOrders)
    {
        // The main order is required, while the included list is stored as given and exposed as
        // nullable, so consumers must handle null there.
        ProductionOrder = productionOrder ?? throw new ArgumentNullException(nameof(productionOrder));
        IncludedProductionOrders = includedProductionOrders;
    }

    public ProductionOrder ProductionOrder { get; }
    public List<ProductionOrder>? IncludedProductionOrders { get; }
}

public class ProductionOrderSaveEntityResult : CustomFunctionArgument
{
    /// <summary>
    /// The main entity id is returned separately from the dictionary of save data keyed by entity
    /// id.
    /// </summary>
    public ProductionOrderSaveEntityResult(int mainEntityId, Dictionary<int, GenericSaveData> genericSaveDataById)
    {
        MainEntityId = mainEntityId;
        GenericSaveDataById = genericSaveDataById;
    }

    public int MainEntityId { get; }
    public Dictionary<int, GenericSaveData> GenericSaveDataById { get; }
}

/// <summary>
/// This has no constructor: ActiveProductExists starts false and ApplyConstraintsResult starts null
/// until the producer assigns them.
/// </summary>
public class ProductionOrderSetActiveProductToProductionOrderResult : CustomFunctionArgument
{
    /// <summary>
    /// Can be a production order or included production order main product
    /// </summary>
    public bool ActiveProductExists { get; set; }

    public ProductionOrderApplyConstraintsFromProductResult? ApplyConstraintsResult { get; set; }
}

public class ProductionOrderSetConsolidatedMaterialValueArg : CustomFunctionArgument
{
    /// <summary>
    /// The row is identified by material typed id and constraint type name, and FieldName selects
    /// the field. NewValue is an untyped object, and nothing here checks that its runtime type
    /// suits that field.
    /// </summary>
    public ProductionOrderSetConsolidatedMaterialValueArg(NorrorelTypedId materialTypedId, string constraintTypeName, string fieldName, object newValue)
    {
        this.MaterialTypedId = materialTypedId;
        this.ConstraintTypeName = constraintTypeName;
        this.FieldName = fieldName;
        this.NewValue = newValue;
    }

    public NorrorelTypedId MaterialTypedId { get; }
    public String ConstraintTypeName { get; }
    public String FieldName { get; }
    public Object NewValue { get; }
}
