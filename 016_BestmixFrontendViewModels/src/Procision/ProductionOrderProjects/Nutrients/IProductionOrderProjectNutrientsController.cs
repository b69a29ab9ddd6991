/*
 * Controller contract for nutrients in a production order project. It offers the possible nutrient
 * selection tables and a mandatory-table flag, reacts to a table being chosen, and calculates
 * analysis values. It builds overview and detail rows and applies edited nutrient constraint
 * values, with an event for table selection and one for edits.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.CommonEventArgs.Projects;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.Nutrients;

public interface IProductionOrderProjectNutrientsController
{
    bool HasReferenceExternalConstraint { get; }

    ExternalConstraint GetExternalConstraint();

    bool GetTemplateMandatoryNST();

    NutrientSelectionTableSelectionValueCollection GetPossibleNutrientSelectionTables();

    Task OnNutrientSelectionTableSelected(ListNutrientSelectionTable nutrientSelectionTable);

    Task CalculateAnalysisValues();

    /// <summary>
    /// Returns the overview rows paired with a separate list of integers in one tuple.
    /// </summary>
    Task<(ProductionOrderProjectNutrientOverviewRowCollection, List<int>)> BuildNutrientOverviewRows();

    /// <summary>
    /// Detail rows are built for one nutrient id and value type, with a flag for whether any
    /// production order is approved or archived.
    /// </summary>
    Task<ProductionOrderProjectNutrientDetailRowCollection> BuildNutrientDetailRows(int rowNutrientId, BestmixFormulaNutrientValueType rowNutrientValueType, bool isAnyProductionOrderApprovedOrArchived);

    Task OnNutrientConstraintValueEdited(ProductionOrderSetNutrientValueArg nutrientArg);

    event EventHandler<NutrientSelectionTableSelectedEventArgs> NutrientSelectionTableSelected;
    event EventHandler<NutrientValueChangedEventArgs> NutrientConstraintValueEdited;
}
