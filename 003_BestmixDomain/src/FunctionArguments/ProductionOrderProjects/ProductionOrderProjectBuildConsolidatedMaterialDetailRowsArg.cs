/*
 * Holds the single input for building consolidated material detail rows: the material, given as a
 * NorrorelTypedId rather than a bare int id. The value is set once and is read-only.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.ProductionOrderProjects;

public class ProductionOrderProjectBuildConsolidatedMaterialDetailRowsArg : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderProjectBuildConsolidatedMaterialDetailRowsArg"/> class.
    /// </summary>
    public ProductionOrderProjectBuildConsolidatedMaterialDetailRowsArg(NorrorelTypedId materialTypedId)
    {
        this.MaterialTypedId = materialTypedId;
    }

    #endregion Constructors

    #region Properties

    public NorrorelTypedId MaterialTypedId { get; }

    #endregion Properties
}
