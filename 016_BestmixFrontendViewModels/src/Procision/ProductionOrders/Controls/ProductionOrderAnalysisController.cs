/*
 * Relays production-order analysis edits to listeners. A nutrient constraint edit first runs
 * through the state helper as the shared set-nutrient-value function. Only a successful response
 * raises NutrientConstraintValueEdited, carrying the argument's values and tagged as coming from
 * formula detail. Grid changes skip any backend call and are forwarded at once as AnalysisGridSet
 * with the last focused section.
 */
using System;
using System.Threading.Tasks;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.CommonEventArgs.Projects;
using Bestmix.Frontend.ViewModels.Main.Formulas.Enums;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Business;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.SharedState;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls;

public sealed class ProductionOrderAnalysisController : IProductionOrderAnalysisController
{
    private readonly IProductionOrderStateHelper _stateHelper;

    public ProductionOrderAnalysisController(IProductionOrderStateHelper stateHelper)
    {
        _stateHelper = stateHelper;
    }

    #region Events

    public event EventHandler<NutrientValueChangedEventArgs> NutrientConstraintValueEdited;
    
    public event EventHandler<ProductionOrderGridChangedEventArgs> AnalysisGridSet;

    #endregion

    public async Task OnNutrientConstraintValueEdited(ProductionOrder productionOrder, ProductionOrderSetNutrientValueArg setValueArg)
    {
        // The function is awaited before any event fires, so listeners only hear of values the
        // shared function accepted.
        var response = await _stateHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderSetNutrientValue, productionOrder, setValueArg);
        // On failure no event is raised and the response is dropped without surfacing an error
        // here.
        if (response.Success)
        {
            NutrientConstraintValueEdited?.Invoke(this, new NutrientValueChangedEventArgs(
                NutrientChangeOrigin.FormulaDetail,
                setValueArg.MainFormulaTypedId,
                setValueArg.NutrientId,
                setValueArg.FieldName,
                setValueArg.ConstraintTypeName,
                setValueArg.NewValue
            ));
        }
    }

    public void OnAnalysisGridSet(EFocusedScreenSection lastFocusedGridSection)
    {
        // The event is raised synchronously on the caller's thread and does nothing when no
        // handler is attached.
        AnalysisGridSet?.Invoke(this, new ProductionOrderGridChangedEventArgs(lastFocusedGridSection));
    }
}
