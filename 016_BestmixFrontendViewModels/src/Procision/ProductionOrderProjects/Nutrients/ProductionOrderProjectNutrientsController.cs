/*
 * Connects the production order project's nutrient screens to server-side shared functions, each
 * run through the view model helper together with the project's shared state. Template settings,
 * possible nutrient selection tables and the optional reference external constraint are read from
 * the helper. BuildNutrientOverviewRows makes two calls in order: it refreshes the nutrients
 * first, then builds the overview rows. Detail rows are built with an argument describing the
 * selected nutrient row. The two On methods raise events that subscribers react to; the constraint
 * edit raises its event only after the shared function reports success.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.CommonEventArgs.Projects;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.SharedState;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.Nutrients;

public class ProductionOrderProjectNutrientsController : IProductionOrderProjectNutrientsController
{
    private readonly ProductionOrderProjectNutrientsViewModel _nutrientsViewModel;
    private readonly ProductionOrderProjectViewModelHelper _viewModelHelper;
    /// <summary>
    /// Optional id; when null, HasReferenceExternalConstraint is false and GetExternalConstraint
    /// returns null.
    /// </summary>
    private readonly int? _referenceExternalConstraintId;

    public ProductionOrderProjectNutrientsController(ProductionOrderProjectNutrientsViewModel productionOrderProjectNutrientsViewModel, ProductionOrderProjectViewModelHelper viewModelHelper, int? referenceExternalConstraintId)
    {
        _nutrientsViewModel = productionOrderProjectNutrientsViewModel;
        _viewModelHelper = viewModelHelper;
        _referenceExternalConstraintId = referenceExternalConstraintId;
    }

    public bool HasReferenceExternalConstraint => _referenceExternalConstraintId.HasValue;

    public ExternalConstraint GetExternalConstraint()
    {
        // Returns null without calling the helper when no reference id was supplied.
        if (!_referenceExternalConstraintId.HasValue) return null;

        return _viewModelHelper.GetExternalConstraint(_referenceExternalConstraintId.Value);
    }

    public bool GetTemplateMandatoryNST()
    {
        return _viewModelHelper.ProjectTemplate.MandatoryNST;
    }

    public NutrientSelectionTableSelectionValueCollection GetPossibleNutrientSelectionTables()
    {
        // Possible tables are derived from the project template together with the nutrient
        // selection tables the helper holds.
        return NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables(_viewModelHelper.ProjectTemplate, _viewModelHelper.NutrientSelectionTables);
    }

    public async Task CalculateAnalysisValues()
    {
        await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderProjectCalculateAnalysisValues);
    }

    public async Task<(ProductionOrderProjectNutrientOverviewRowCollection, System.Collections.Generic.List<int>)> BuildNutrientOverviewRows()
    {
        // The refresh is awaited before the rows are built, so the overview build starts only
        // after the refresh completes; its result supplies the nutrient sequence from constraints.
        FunctionResponse refreshNutrientsResponse = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderProjectRefreshNutrients);
        var refreshResult = refreshNutrientsResponse.Result.Json.FromJson<ProductionOrderProjectRefreshNutrientsResult>();

        FunctionResponse response = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderProjectBuildNutrientOverviewRows);
        var rows = response.Result.Json.FromJson<ProductionOrderProjectNutrientOverviewRowCollection>();
        // The tuple pairs rows from the second call with the sequence from the first call.
        return (rows, refreshResult.NutrientSequenceFromConstraints);
    }

    public async Task<ProductionOrderProjectNutrientDetailRowCollection> BuildNutrientDetailRows(int rowNutrientId, BestmixFormulaNutrientValueType rowNutrientValueType, bool isAnyProductionOrderApprovedOrArchived)
    {
        // The value type is passed as its Name string rather than as the value type object.
        var arg = new ProductionOrderProjectBuildNutrientDetailRowsArg(rowNutrientId, rowNutrientValueType.Name, isAnyProductionOrderApprovedOrArchived);
        FunctionResponse response = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderProjectBuildNutrientDetailRows, arg);

        return response.Result.Json.FromJson<ProductionOrderProjectNutrientDetailRowCollection>();
    }

    public event EventHandler<NutrientSelectionTableSelectedEventArgs> NutrientSelectionTableSelected;
    /// <summary>
    /// Only raises the event synchronously and returns a completed task to fit the async signature.
    /// </summary>
    public Task OnNutrientSelectionTableSelected(Bestmix.Domain.ListObjects.ListNutrientSelectionTable nutrientSelectionTable)
    {
        NutrientSelectionTableSelected?.Invoke(this, new NutrientSelectionTableSelectedEventArgs(nutrientSelectionTable));
        return Task.CompletedTask;
    }

    public event EventHandler<NutrientValueChangedEventArgs> NutrientConstraintValueEdited;
    public async Task OnNutrientConstraintValueEdited(ProductionOrderSetNutrientValueArg setNutrientArg)
    {
        var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderProjectSetNutrientConstraintValue, setNutrientArg);
        // When the shared function fails, no event is raised and nothing is thrown here.
        var result = response.Success;

        if (result)
        {
            // The event is tagged with the NutrientDetail origin and carries the edited formula,
            // nutrient, field, constraint type and new value taken from the argument.
            NutrientConstraintValueEdited?.Invoke(this, new NutrientValueChangedEventArgs(NutrientChangeOrigin.NutrientDetail, setNutrientArg.MainFormulaTypedId, setNutrientArg.NutrientId, setNutrientArg.FieldName, setNutrientArg.ConstraintTypeName, setNutrientArg.NewValue));
        }
    }
}
