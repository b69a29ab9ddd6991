/*
 * Bundles the open production orders result with the results of applying constraints from
 * products, for the optimization step.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.ProductionOrderProjects;

public sealed class ProductionOrderProjectGetDataForOptimizeResult : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// Newtonsoft.Json uses this empty constructor and then assigns both properties through their
    /// public setters; until something assigns them, both are null.
    /// </summary>
    [JsonConstructor]
    public ProductionOrderProjectGetDataForOptimizeResult()
    {
    }

    #endregion Constructors

    #region Properties

    public OpenProductionOrdersResult OpenProductionOrdersResult { get; set; }
    public List<ProductionOrderApplyConstraintsFromProductResult> ApplyConstraintsFromProductResults { get; set; }

    #endregion Properties
}
