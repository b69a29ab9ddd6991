/*
 * Reports an optimization outcome: a status, total price values, per-order results and
 * unavailable-material reports. The status is stored only by its name, which is what gets
 * serialized, and the typed status is looked up from that name on every read.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Procision;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.ProductionOrderProjects;

public class ProductionOrderProjectOptimizeResult : CustomFunctionArgument
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderProjectOptimizeResult"/> class.
    /// </summary>
    public ProductionOrderProjectOptimizeResult() : this(optimizationStatus: null, totalPrice: null, totalPricePerWeightUnit: null, productionOrderOptimizationResults: [], reportedUnavailableMaterials: [])
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderProjectOptimizeResult"/> class.
    /// </summary>
    public ProductionOrderProjectOptimizeResult(BestmixFormulaOptimizationStatus optimizationStatus, double? totalPrice, double? totalPricePerWeightUnit, List<ProductionOrderOptimizationResult> productionOrderOptimizationResults, List<ProductionOrderReportUnavailableMaterialsResult> reportedUnavailableMaterials)
    {
        // A null status stores a null name; the parameterless constructor passes null here,
        // together with null prices and two empty lists.
        this.OptimizationStatusName = optimizationStatus?.Name;
        this.TotalPrice = totalPrice;
        this.TotalPricePerWeightUnit = totalPricePerWeightUnit;
        // Both lists are required at construction, though the public setters allow them to be
        // replaced later, for example during deserialization.
        this.ProductionOrderOptimizationResults = productionOrderOptimizationResults ?? throw new ArgumentNullException(nameof(productionOrderOptimizationResults));
        this.ReportedUnavailableMaterials = reportedUnavailableMaterials ?? throw new ArgumentNullException(nameof(reportedUnavailableMaterials));
    }

    #region Properties

    /// <summary>
    /// ValidationErrors is derived, not stored: it is true exactly when the status looked up from
    /// OptimizationStatusName is null.
    /// </summary>
    [JsonIgnore]
    public bool ValidationErrors { get => this.OptimizationStatus == null; }

    public string OptimizationStatusName { get; set; }

    /// <summary>
    /// This property is excluded from JSON and recomputed through GetByName on every access, so
    /// changing OptimizationStatusName immediately changes both this value and ValidationErrors.
    /// </summary>
    [JsonIgnore]
    public BestmixFormulaOptimizationStatus OptimizationStatus => BestmixFormulaOptimizationStatus.GetByName(this.OptimizationStatusName);

    public double? TotalPrice { get; set; }
    public double? TotalPricePerWeightUnit { get; set; }
    public List<ProductionOrderOptimizationResult> ProductionOrderOptimizationResults { get; set; }
    public List<ProductionOrderReportUnavailableMaterialsResult> ReportedUnavailableMaterials { get; set; }
    #endregion Properties
}
