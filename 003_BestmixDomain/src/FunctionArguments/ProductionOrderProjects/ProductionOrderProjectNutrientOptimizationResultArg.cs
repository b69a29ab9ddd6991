/*
 * Wraps a list of per-production-order nutrient optimization results so that it can be passed as
 * one function argument.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Procision;

namespace Bestmix.Domain.FunctionArguments.ProductionOrderProjects;

public class ProductionOrderProjectNutrientOptimizationResultArg : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderProjectNutrientOptimizationResultArg"/> class.
    /// </summary>
    public ProductionOrderProjectNutrientOptimizationResultArg(List<ProductionOrderNutrientsOptimizationResult> productionOrderNutrientsOptimizationResults)
    {
        // The list is kept as given without a null check, and because the property is get-only,
        // the reference cannot be replaced after construction.
        this.ProductionOrderNutrientsOptimizationResults = productionOrderNutrientsOptimizationResults;
    }

    #endregion Constructors

    #region Properties

    public List<ProductionOrderNutrientsOptimizationResult> ProductionOrderNutrientsOptimizationResults { get; }

    #endregion Properties
}
