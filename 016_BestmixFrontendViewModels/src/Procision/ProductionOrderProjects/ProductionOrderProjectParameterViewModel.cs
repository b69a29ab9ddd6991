/*
 * Provides the parameters edit tab of a production order project. It loads ingredient pricelists
 * and production lines from the API, then builds a plain form context that the shared helper fills
 * with fields and the project template's edit settings adjust. It uses the same lifecycle as the
 * general tab: setup runs once per open entity, guarded by a flag, and OnBeforeEntityClose
 * disposes the form and clears the flag. Whether the allowed-deviation field is shown depends on
 * the entity's optimization type.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.SharedState;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FormFieldKeys = Bestmix.Domain.NorrorelEnums.FormFieldKeys;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects;

public class ProductionOrderProjectParameterViewModel : EditViewModelPartBase<ProductionOrderProject>, ICanHaveMultipleViews, IHasFieldErrors,
    IHasPricelists, IHasProductionLines, IHasAllowedDeviation
{
    private readonly ProductionOrderProjectViewModelHelper _viewModelHelper;
    private readonly ProductionOrderProjectFormContextHelper _formContextHelper;

    /// <summary>
    /// Set before the first await in InitializeFormContext, so overlapping OnInitialized and
    /// OnAfterEntityOpen calls cause only one load.
    /// </summary>
    private bool _isInitialized;

    /// <summary>
    /// These stay null until InitializeFormContext assigns them.
    /// </summary>
    private string _currentView;
    private List<ListIngredientPricelist> _pricelists;
    private List<ListProductionLine> _productionLines;
    private NorrorelFormContext2<ProductionOrderProjectParameterViewModel> _formContext;


    public ProductionOrderProjectParameterViewModel(
        ProductionOrderProjectViewModelHelper viewModelHelper,
        ProductionOrderProjectFormContextHelper formContextHelper)
    {
        _viewModelHelper = viewModelHelper ?? throw new ArgumentNullException(nameof(viewModelHelper));
        _formContextHelper = formContextHelper;
    }


    public string CurrentView
    {
        get => _currentView;
        set
        {
            if (string.Equals(_currentView, value, StringComparison.Ordinal))
                return;

            _currentView = value;
            OnPropertyChanged(nameof(CurrentView));
        }
    }

    IDictionary<object, object> ICanHaveMultipleViews.Views
        => base.Views;

    public override void NotifyValidation()
        => this.Refresh();

    /// <summary>
    /// Treats a missing Entity as invalid, because null != true is true.
    /// </summary>
    public override bool HasValidationErrors
        => Entity?.IsValid != true;

    public override NorrorelFieldErrors ValidationErrors
        => Entity?.FieldErrors;

    public List<ListIngredientPricelist> Pricelists
    {
        get => _pricelists;
        set
        {
            // A reference check: assigning a fresh list with identical items still notifies
            // listeners.
            if (Equals(_pricelists, value))
                return;
            _pricelists = value;
            OnPropertyChanged(nameof(Pricelists));
        }
    }

    public List<ListProductionLine> ProductionLines
    {
        get => _productionLines;
        set
        {
            if (Equals(_productionLines, value))
                return;
            _productionLines = value;
            OnPropertyChanged(nameof(ProductionLines));
        }
    }

    public NorrorelFormContext2<ProductionOrderProjectParameterViewModel> FormContext
    {
        get => _formContext;
        set
        {
            if (Equals(_formContext, value))
                return;

            _formContext = value;
            OnPropertyChanged(nameof(FormContext));
        }
    }

    public override NorrorelTranslateToken DisplayToken
        => BestmixToken.Navigation_Parameters;

    /// <summary>
    /// True only when the entity's optimization type name equals the Target type's name. With no
    /// Entity the left side is null, which never equals a non-null name, so the result is false.
    /// </summary>
    public bool ShowAllowedDeviation => Entity?.OptimizationTypeName ==
        BestmixFormulaOptimizationType.Target.Name;

    public override async Task OnInitialized()
    {
        if (!_isInitialized)
            await InitializeFormContext();
    }

    protected override async Task OnAfterEntityOpen()
    {
        if (!_isInitialized)
            await InitializeFormContext();
    }

    protected override async Task OnBeforeEntityClose()
    {
        await base.OnBeforeEntityClose();

        // Disposes the form but keeps the reference until the next initialization replaces it.
        FormContext?.Dispose();

        // Cleared so the next entity open rebuilds the lists and the form.
        _isInitialized = false;
    }

    private async Task InitializeFormContext()
    {
        _isInitialized = true;

        var pricelists = await ApiClient.GetListObjects<ListIngredientPricelist>();
        Pricelists = pricelists.ToList();

        var productionLines = await ApiClient.GetListObjects<ListProductionLine>();
        ProductionLines = productionLines.ToList();

        // The form is built after both lists are assigned, so fields that read Pricelists or
        // ProductionLines find them populated; unlike the general tab, building it needs no await.
        FormContext = CreateParameterForm();
    }

    private NorrorelFormContext2<ProductionOrderProjectParameterViewModel> CreateParameterForm()
    {
        // A plain form context with no header builder. All fields come from the helper.
        var formContext = new NorrorelFormContext2<ProductionOrderProjectParameterViewModel>(this);

        // Uses the helper's production-order-project extension rather than the header extension
        // used by the general tab.
        _formContextHelper.ExtendProductionOrderProjectFormContext(formContext, this);

        var templateSettings = _viewModelHelper.ProjectTemplate.TemplateSettings;
        var formSettings = Helpers.TemplateSettingsHelper
            .GetFormTemplateSettingsForEdit<FormFieldKeys.ProductionOrderProjectFormFieldKey>(
                templateSettings.FormPropertyScreenSettings, BestmixDomainType.ProductionOrderProject);
        // Applied last so the template settings reach every field the helper has just added;
        // _viewModelHelper.ProjectTemplate must already be available.
        formContext.ApplyTemplateSettings(formSettings);

        return formContext;
    }

    public NorrorelFieldErrors FieldErrors => Entity?.FieldErrors;
}
