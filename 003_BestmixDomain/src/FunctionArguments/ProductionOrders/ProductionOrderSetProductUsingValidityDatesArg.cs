/*
 * Supplies an optional production date and a list of ListProduct entries for setting a product
 * based on validity dates.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Domain.FunctionArguments.ProductionOrders;

public class ProductionOrderSetProductUsingValidityDatesArg : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderSetProductUsingValidityDatesArg"/> class.
    /// </summary>
    public ProductionOrderSetProductUsingValidityDatesArg(DateTime? productionDate, List<ListProduct> productsFromMaster)
    {
        // Neither value is checked: the date may be null, and the list is stored as given, which
        // may also be null.
        this.ProductionDate = productionDate;
        this.ProductsFromMaster = productsFromMaster;
    }

    #endregion Constructors

    #region Properties

    public DateTime? ProductionDate { get; }
    public List<ListProduct> ProductsFromMaster { get; }

    #endregion Properties
}
