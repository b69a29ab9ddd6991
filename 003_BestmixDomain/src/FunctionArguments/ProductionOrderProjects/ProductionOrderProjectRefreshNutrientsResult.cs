/*
 * Returns a sequence of nutrient ids taken from constraints; the list is stored as passed, without
 * a null check, and cannot be replaced afterwards.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.ProductionOrderProjects;

public class ProductionOrderProjectRefreshNutrientsResult : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderProjectRefreshNutrientsResult"/> class.
    /// </summary>
    public ProductionOrderProjectRefreshNutrientsResult(List<int> nutrientSequenceFromConstraints)
    {
        this.NutrientSequenceFromConstraints = nutrientSequenceFromConstraints;
    }

    #endregion Constructors

    #region Properties

    public List<int> NutrientSequenceFromConstraints { get; }

    #endregion Properties
}
