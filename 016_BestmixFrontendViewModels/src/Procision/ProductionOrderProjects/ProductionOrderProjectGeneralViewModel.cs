/*
 * Provides the general edit tab of a production order project. It loads the animal-type and
 * production-line lists from the API and then builds a header form: a shared builder creates it,
 * the form helper extends it and the project template's settings adjust it. A flag makes sure that
 * setup runs only once per open entity. OnBeforeEntityClose disposes the header form and clears
 * the flag, so the next open rebuilds everything. Validation state and field errors are read live
 * from the current Entity rather than cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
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
using Bestmix.Frontend.ViewModels.Main;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.SharedState;
using FormFieldKeys = Bestmix.Domain.NorrorelEnums.FormFieldKeys;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects;

public class ProductionOrderProjectGeneralViewModel :
    EditViewModelPartBase<ProductionOrderProject>,
    IHasAnimalTypes,
    IHasProductionLines,
    ICanHaveMultipleViews,
    IHasFieldErrors
{
    private readonly ProductionOrderProjectViewModelHelper _viewModelHelper;
    private readonly ProductionOrderProjectFormContextHelper _formContextHelper;

    /// <summary>
    /// Set at the start of InitializeFormContext, before its first await. A second lifecycle call
    /// that arrives while the lists are still loading therefore sees true and skips, instead of
    /// starting a second load.
    /// </summary>
    private bool _isInitialized = false;

    /// <summary>
    /// Declared non-null with the null-forgiving operator, yet these stay null until
    /// InitializeFormContext has assigned them; reading them before that returns null.
    /// </summary>
    private NorrorelFormContext2<ProductionOrderProjectGeneralViewModel> _headerFormContext = null!;
    private List<ListAnimalType> _animalTypes = null!;
    private List<ListProductionLine> _productionLines = null!;
    private string _currentView = null!;


    public ProductionOrderProjectGeneralViewModel(
        ProductionOrderProjectViewModelHelper viewModelHelper,
        ProductionOrderProjectFormContextHelper formContextHelper)
    {
        _viewModelHelper = viewModelHelper ?? throw new ArgumentNullException(nameof(viewModelHelper));
        _formContextHelper = formContextHelper;
    }


    public NorrorelFormContext2<ProductionOrderProjectGeneralViewModel> HeaderFormContext
    {
        get => _headerFormContext;
        set
        {
            if (Equals(_headerFormContext, value))
                return;

            _headerFormContext = value;
            OnPropertyChanged(nameof(HeaderFormContext));
        }
    }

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

        // The form is disposed but the field is not cleared, so HeaderFormContext still returns
        // the disposed instance until the next initialization replaces it.
        HeaderFormContext?.Dispose();

        // Reset so that OnAfterEntityOpen for the next entity runs the whole setup again.
        _isInitialized = false;
    }

    private async Task InitializeFormContext()
    {
        _isInitialized = true;

        var animalTypes = await ApiClient.GetListObjects<ListAnimalType>();
        AnimalTypes = animalTypes.ToList();

        var productionLines = await ApiClient.GetListObjects<ListProductionLine>();
        ProductionLines = productionLines.ToList();

        // Built only after both lists are assigned, so any form field that reads AnimalTypes or
        // ProductionLines from this view model finds them filled.
        HeaderFormContext = await CreateHeaderFormContext();
    }

    public List<ListAnimalType> AnimalTypes
    {
        get => _animalTypes;
        set
        {
            // List<T> does not override Equals, so this is a reference check: a new list with the
            // same items still raises PropertyChanged.
            if (Equals(_animalTypes, value))
                return;
            _animalTypes = value;
            OnPropertyChanged(nameof(AnimalTypes));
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

    public override void NotifyValidation()
        => this.Refresh();

    /// <summary>
    /// A null Entity counts as invalid: null != true is true, so no entity means
    /// HasValidationErrors is true.
    /// </summary>
    public override bool HasValidationErrors
        => Entity?.IsValid != true;

    public override NorrorelFieldErrors ValidationErrors
        => Entity?.FieldErrors;

    public string CurrentView
    {
        get => _currentView;
        set
        {
            // Ordinal, case-sensitive comparison; null compared with null counts as equal and
            // raises no notification.
            if (string.Equals(_currentView, value, StringComparison.Ordinal))
                return;

            _currentView = value;
            OnPropertyChanged(nameof(CurrentView));
        }
    }

    /// <summary>
    /// Explicit interface implementation that hands the base class's Views dictionary to
    /// ICanHaveMultipleViews callers.
    /// </summary>
    IDictionary<object, object> ICanHaveMultipleViews.Views
        => base.Views;

    public override NorrorelTranslateToken DisplayToken
        => NorrorelTranslateToken.General;

    /// <summary>
    /// Order matters: the builder first creates the base header form, then the helper adds the
    /// fields for the EditGeneralView origin, and the template settings come last so they apply to
    /// every field added before them. _viewModelHelper.ProjectTemplate must already be set when
    /// this runs.
    /// </summary>
    private async Task<NorrorelFormContext2<ProductionOrderProjectGeneralViewModel>> CreateHeaderFormContext()
    {
        var formContext = await HeaderFormContextBuilder
            .CreateHeaderForm<ProductionOrderProjectGeneralViewModel, ProductionOrderProject>(this);

        _formContextHelper.ExtendEntityHeaderFormContext(
            formContext, this, ProductionOrderProjectHeaderFormOrigin.EditGeneralView);

        var templateSettings = _viewModelHelper.ProjectTemplate.TemplateSettings;
        var formSettings = Helpers.TemplateSettingsHelper
            .GetFormTemplateSettingsForEdit<FormFieldKeys.ProductionOrderProjectFormFieldKey>(
                templateSettings.FormPropertyScreenSettings, BestmixDomainType.ProductionOrderProject);
        formContext.ApplyTemplateSettings(formSettings);

        return formContext;
    }

    public NorrorelFieldErrors FieldErrors => Entity?.FieldErrors;
}
