/*
 * Shared state for a production order screen: the main, previous and included orders, the
 * template, the product, the lot ids, change management, per-order prices and the last focused
 * tab. It also carries helpers that run API and shared functions, export, check permissions and
 * create the include edit dialog. Every part of the screen that holds this interface reaches the
 * same state.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Enums;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.SharedState;

public interface IProductionOrderStateHelper : ICanExecuteSharedFunction, ICanExecuteApiFunction
{
    ProductionOrderChangeManagement ChangeManagement { get;  }
    ProductionOrderTemplate Template { get; }
    ProductionOrder MainProductionOrder { get; }
    Product Product { get; }
    ProductionOrder PreviousProductionOrder { get; }
    List<int> LotIds { get; }
    int DryMatterId { get; }
    /// <summary>
    /// Returns an IDisposable, so callers can scope it with a using statement.
    /// </summary>
    IDisposable CreateButtonBarDisabler();
    /// <summary>
    /// A ConcurrentDictionary, so prices can be read and written from concurrent tasks.
    /// </summary>
    ConcurrentDictionary<int, ProductionOrderPrices> ProductionOrderPricesById { get; }
    List<ListProduct> ProductsFromMaster { get; }
    List<ProductionOrder> IncludedProductionOrders { get; }
    EFocusedTabSection LastFocusedTabSection { get; set; }

    /// <summary>
    /// Declared with new, which hides the inherited member of the same name; the argument defaults
    /// to null.
    /// </summary>
    new Task<FunctionResponse> ExecuteFunction(
        NorrorelApiFunction apiFunction,
        FunctionArgument functionArgument = null);

    new Task<FunctionResponse> ExecuteFunctionPassingSharedState(
        NorrorelSharedFunction sharedFunction,
        FunctionArgument arg = null);

    /// <summary>
    /// An overload that also takes the ProductionOrder to pass along.
    /// </summary>
    new Task<FunctionResponse> ExecuteFunctionPassingSharedState(
        NorrorelSharedFunction sharedFunction,
        ProductionOrder productionOrder,
        FunctionArgument arg = null);

    Task ExportProductionOrder(Configuration exportConfiguration);

    bool HasDataPermissionOnProductionOrder(int productionOrderId, EntityPermission permission);
    IncludeProductionOrderEditDialogViewModel CreateIncludeProductionOrderEditDialog(int productionOrderId);
    Task UpdateBasalQuantityForIncludes(int productId, double? visualBasalQuantity);
}
