/*
 * Carries two optional ids for calculating report rows; unlike most argument types here, it is
 * sealed and does not derive from CustomFunctionArgument.
 */
namespace Bestmix.Domain.FunctionArguments.ProductionOrderProjects;

public sealed class ProductionOrderProjectCalculateReportRowsArg
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderProjectCalculateReportRowsArg"/> class.
    /// </summary>
    public ProductionOrderProjectCalculateReportRowsArg(int? nutrientSelectionTableForProductionOrderProjectId, int? animalTypeId)
    {
        this.NutrientSelectionTableForProductionOrderProjectId = nutrientSelectionTableForProductionOrderProjectId;
        this.AnimalTypeId = animalTypeId;
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// Either id may be null, and although the setters are private, only the constructor assigns
    /// them.
    /// </summary>
    public int? NutrientSelectionTableForProductionOrderProjectId { get; private set; }
    public int? AnimalTypeId { get; private set; }

    #endregion Properties
}
