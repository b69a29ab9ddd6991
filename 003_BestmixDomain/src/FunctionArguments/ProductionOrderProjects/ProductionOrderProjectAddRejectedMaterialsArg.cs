/*
 * Names, by id, the production orders whose rejected materials are to be added; the id list is the
 * only input.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.ProductionOrderProjects;

public class ProductionOrderProjectAddRejectedMaterialsArg : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderProjectAddRejectedMaterialsArg"/> class.
    /// </summary>
    public ProductionOrderProjectAddRejectedMaterialsArg(List<int> productionOrderIds)
    {
        // Null is rejected at construction, while an empty list is accepted as given.
        this.ProductionOrderIds = productionOrderIds ?? throw new ArgumentNullException(nameof(productionOrderIds));
    }

    #endregion Constructors

    #region Properties

    public List<int> ProductionOrderIds { get; }

    #endregion Properties
}
