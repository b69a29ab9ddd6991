/*
 * Carries unavailable-material report results to the builder of message rows; this is the same
 * element type that ProductionOrderProjectOptimizeResult exposes in ReportedUnavailableMaterials.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Procision;

namespace Bestmix.Domain.FunctionArguments.ProductionOrderProjects;

public class ProductionOrderProjectBuildUnavailableMaterialsMessageRowsArg : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderProjectBuildUnavailableMaterialsMessageRowsArg"/> class.
    /// </summary>
    public ProductionOrderProjectBuildUnavailableMaterialsMessageRowsArg(List<ProductionOrderReportUnavailableMaterialsResult> resultReportedUnavailableMaterials)
    {
        // Null is rejected at construction, while an empty list passes through unchanged.
        this.ResultReportedUnavailableMaterials = resultReportedUnavailableMaterials ?? throw new ArgumentNullException(nameof(resultReportedUnavailableMaterials));
    }

    #endregion Constructors

    #region Properties

    public List<ProductionOrderReportUnavailableMaterialsResult> ResultReportedUnavailableMaterials { get; }

    #endregion Properties
}
