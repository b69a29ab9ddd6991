/*
 * Drives the parameters tab for one production order inside a project. InitializeParameters loads
 * the order's related data through the controller, creates a parameter value helper once and
 * reuses it, runs each parameter value through it, then builds an extra information view model and
 * makes it the active item. Initialized marks whether that has finished, and Clear resets the
 * extra information view model and the flag.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Helpers;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.ProductionOrders.ProductionOrderDetail
{
public class ProductionOrderProjectProductionOrderParametersControlViewModel : ViewModelBase, IProductionOrderProjectProductionOrderParametersControlViewModel
{
    private readonly IProductionOrderProjectProductionOrdersController _productionOrdersController;
    private readonly WorkingDataSet _workingDataSet;
    private bool _initialized;
    private ProductionOrderExtraInformationViewModel _extraInformationViewModel;
    private ParameterValueHelper _parameterValueHelper;

    public ProductionOrderProjectProductionOrderParametersControlViewModel(IProductionOrderProjectProductionOrdersController productionOrdersController)
    {
        _productionOrdersController = productionOrdersController;
        // Created once per view model and passed to every extra information view model that
        // InitializeParameters builds.
        _workingDataSet = new WorkingDataSet(ClientContext);
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Parameters;

    public bool Initialized
    {
        get => _initialized;
        private set
        {
            // Skips the change notification when the value is unchanged.
            if (_initialized == value) return;
            _initialized = value;
            OnPropertyChanged();
        }
    }

    public ProductionOrderExtraInformationViewModel ExtraInformationViewModel
    {
        get => _extraInformationViewModel;
        private set
        {
            // object.Equals handles null on either side, so the first assignment from null works.
            if (Equals(_extraInformationViewModel, value)) return;
            _extraInformationViewModel = value;
            OnPropertyChanged();
        }
    }

    public async Task InitializeParameters(ProductionOrder productionOrder, BestmixFormulaOptimizationStatus optimizationStatus, Bestmix.Domain.Dtos.Procision.ProductionOrderPrices prices)
    {
        // The related data supplies the template, the product and the previous production order
        // used below.
        ProductionOrderProjectGetRelatedDataForProductionOrderResult relatedData =
            await _productionOrdersController.GetRelatedDataForProductionOrder(productionOrder.Id);

        // The helper is created on the first initialization only and reused on later calls.
        if (_parameterValueHelper == null)
        {
            _parameterValueHelper = await ParameterValueHelperFactory.Create(new BestmixSharedBusinessServices(SharedBusinessServices));
        }

        // Each parameter value of the order goes through the helper before the extra information
        // view model is built from the order.
        productionOrder.ParameterValues.ForEach(_parameterValueHelper.CalculateAndSetVisualValues);

        ExtraInformationViewModel = ProductionOrderExtraInformationViewModel.CreateInstanceForProject(productionOrder, relatedData.Template, relatedData.Product, relatedData.PreviousProductionOrder, _workingDataSet);

        // Previous items are cleared before the newly built view model is set as active.
        Items.Clear();
        ActiveItem = ExtraInformationViewModel;

        ExtraInformationViewModel.InitializeForProject(optimizationStatus, prices);

        // Set last, so if any earlier await throws, Initialized stays false.
        Initialized = true;
    }

    public void Clear()
    {
        // Before the first initialization this does nothing, so the possibly null
        // ExtraInformationViewModel is never touched.
        if (Initialized)
        {
            ExtraInformationViewModel.Clear();
            Initialized = false;
        }
    }
}
}
