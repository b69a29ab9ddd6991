/*
 * Collects the inputs for fetching optimization data: the main production order ids, the ids of
 * templates, products and lots that are already loaded, and whether product composition should
 * serve as constraints.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.ProductionOrderProjects;

public class ProductionOrderProjectGetDataForOptimizeArg : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderProjectGetDataForOptimizeArg"/> class.
    /// </summary>
    public ProductionOrderProjectGetDataForOptimizeArg(List<int> mainProductionOrderIds, List<int> loadedProductionOrderTemplateIds, List<int> loadedProductIds, List<int> loadedLotIds, bool useProductCompositionAsConstraints)
    {
        // None of the four lists is checked for null, so each is stored exactly as the caller
        // passes it, and readers must handle null themselves.
        this.MainProductionOrderIds = mainProductionOrderIds;
        this.LoadedProductionOrderTemplateIds = loadedProductionOrderTemplateIds;
        this.LoadedProductIds = loadedProductIds;
        this.LoadedLotIds = loadedLotIds;
        this.UseProductCompositionAsConstraints = useProductCompositionAsConstraints;
    }

    #endregion Constructors

    #region Properties

    public List<int> MainProductionOrderIds { get; }
    public List<int> LoadedProductionOrderTemplateIds { get; }
    public List<int> LoadedProductIds { get; }
    public List<int> LoadedLotIds { get; }
    public bool UseProductCompositionAsConstraints { get; }

    #endregion Properties
}
