/*
 * Identifies the nutrient and the constraint type whose detail rows are built, and carries whether
 * any production order is already approved or archived.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.ProductionOrderProjects;

public class ProductionOrderProjectBuildNutrientDetailRowsArg : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderProjectBuildNutrientDetailRowsArg"/> class.
    /// </summary>
    public ProductionOrderProjectBuildNutrientDetailRowsArg(int nutrientId, string constraintTypeName, bool isAnyProductionOrderApprovedOrArchived)
    {
        this.NutrientId = nutrientId;
        this.ConstraintTypeName = constraintTypeName;
        this.IsAnyProductionOrderApprovedOrArchived = isAnyProductionOrderApprovedOrArchived;
    }

    #endregion Constructors

    public int NutrientId { get; }
    public string ConstraintTypeName { get; }
    /// <summary>
    /// Unlike the other two properties, this one has a public setter, so code holding the argument
    /// can change the flag after construction.
    /// </summary>
    public bool IsAnyProductionOrderApprovedOrArchived { get; set; }
}
