/*
 * Groups the data related to one production order so that a caller receives it as one value: the
 * order itself, its template, a previous production order and a product.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;

namespace Bestmix.Domain.FunctionArguments.ProductionOrderProjects;

public class ProductionOrderProjectGetRelatedDataForProductionOrderResult : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderProjectGetRelatedDataForProductionOrderResult"/> class.
    /// </summary>
    public ProductionOrderProjectGetRelatedDataForProductionOrderResult(ProductionOrder productionOrder, ProductionOrderTemplate template, ProductionOrder previousProductionOrder, Product product)
    {
        // None of the four references is null-checked, so any of them, for example
        // PreviousProductionOrder, may be null, and readers should test before use.
        this.ProductionOrder = productionOrder;
        this.Template = template;
        this.PreviousProductionOrder = previousProductionOrder;
        this.Product = product;
    }

    #endregion Constructors

    #region Properties

    public ProductionOrder ProductionOrder { get; }
    public ProductionOrderTemplate Template { get; }
    public ProductionOrder PreviousProductionOrder { get; }
    public Product Product { get; }

    #endregion Properties
}
