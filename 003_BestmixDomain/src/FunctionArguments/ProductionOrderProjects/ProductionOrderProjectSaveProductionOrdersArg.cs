/*
 * Carries the production order objects to be saved as one function argument.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Procision;

namespace Bestmix.Domain.FunctionArguments.ProductionOrderProjects;

public class ProductionOrderProjectSaveProductionOrdersArg : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderProjectSaveProductionOrdersArg"/> class.
    /// </summary>
    public ProductionOrderProjectSaveProductionOrdersArg(List<ProductionOrder> productionOrders)
    {
        // Null is rejected with ArgumentNullException; an empty list is accepted, and the same
        // list instance is kept rather than copied.
        this.ProductionOrders = productionOrders ?? throw new ArgumentNullException(nameof(productionOrders));
    }

    #endregion Constructors

    #region Properties

    public List<ProductionOrder> ProductionOrders { get; }

    #endregion Properties
}
