/*
 * Runs the processing page of a batch wizard, where ingredient analysis values are edited per
 * customer overlay. When the page is activated with pending changes, it reads the selected
 * customers, nutrients and ingredients from the shared configuration. A loader then fills two row
 * lists: the nutrient-keyed rows feed the per-customer grid, and the other list feeds the
 * per-nutrient and per-ingredient grids. A view lookup switches both the navigation grid of
 * selected entities and the processing grid, and the navigation selection sets that grid's fixed
 * filter. Edits, resets and saving go through the shared helper, and OnInitialized must run before
 * OnActivated because activation dereferences the navigation grids it creates.
 */
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.AnalysisOverlay;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IHasEquationPreview;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IngredientOverlayAnalysis;

/// <summary>
/// Acts as a wizard page that can finish the wizard and save, and holds all per-page grid and
/// filter state. Only the row lists and selections are reloaded later; the view lookup and
/// navigation grids are built once.
/// </summary>
public class IngredientCustomerOverlayAnalysisProcessingViewModel :WizardPageViewModelBase, IWizardFinisher, ICanSave
{
    /// <summary>
    /// Created in the constructor and read only when the label columns are built, to decide whether
    /// a hidden status column is added.
    /// </summary>
    private readonly ApplicationSettings _applicationSettings;

    /// <summary>
    /// These selection lists start empty and are replaced wholesale from the shared configuration
    /// in OnActivated. The navigation grids read them through delegates, so they always see the
    /// current list.
    /// </summary>
    private List<ListCustomer> _selectedCustomers = new();
    private List<ListNutrient> _selectedNutrients = new();
    private List<ListIngredient> _selectedIngredients = new();
    private IControlUserSetting? _processingUserSetting;
    private INorrorelFormContext? _optionViewContext;

    private NorrorelGridContext<ListCustomer>? _customerNavigationGridContext;
    private NorrorelGridContext<ListNutrient>? _nutrientNavigationGridContext;
    private NorrorelGridContext<ListIngredient>? _ingredientNavigationGridContext;
    
    private NorrorelGridContext<CustomerAnalysisOverlayByNutrientRow>? _viewPerCustomerGridContext;
    private NorrorelGridContext<AnalysisOverlayRow>? _viewPerNutrientGridContext;
    private NorrorelGridContext<AnalysisOverlayRow>? _viewPerIngredientGridContext;
    private INorrorelGridContext? _navigationGridContext;
    private INorrorelGridContext? _processingGridContext;
    private bool _visibleColumnOnProduct;
    private bool _visibleColumnOnDm;
    private ICommand? _resetOverlaysCommand;
    /// <summary>
    /// These are fixed filters for the three processing grids, one per view. Each starts as an
    /// empty filter and is replaced, never mutated, when a navigation item is selected.
    /// </summary>
    private NorrorelFilter<CustomerAnalysisOverlayByNutrientRow> _customerFilter = new();
    private NorrorelFilter<CustomerAnalysisOverlayRow> _nutrientFilter = new();
    private NorrorelFilter<CustomerAnalysisOverlayRow> _ingredientFilter = new();
    /// <summary>
    /// This list feeds the per-nutrient and per-ingredient grids, and the list below feeds the
    /// per-customer grid, whatever their names suggest. Both are refilled in place on load, and
    /// their row objects are overwritten in place on edit and reset.
    /// </summary>
    private List<AnalysisOverlayRow> _valuesByCustomerRows = new();
    private List<CustomerAnalysisOverlayByNutrientRow> _valuesByNutrientRows = new();
    private List<NorrorelDomainType>? _optionViewDomainTypes;
    private string? _viewOptionName;
    /// <summary>
    /// State shared with the other pages of the wizard: the configuration, the helper, and the
    /// HasPendingChanges and ValuesChanged flags that this page reads and sets.
    /// </summary>
    private SharedBatchProcessingIngredientCustomerAnalysis SharedState { get; }

    /// <summary>
    /// This is a pass-through to the helper held by the shared state, so every edit, reset and save
    /// uses the same helper instance as the other pages.
    /// </summary>
    private BatchProcessingIngredientCustomerOverlayAnalysisHelper BatchProcessingIngredientOverlayAnalysisHelper =>
        SharedState.BatchProcessingIngredientOverlayAnalysisHelper;

    /// <summary>
    /// Captured once in the constructor; it supplies the weight base unit shown in each nutrient
    /// band header of the per-customer grid.
    /// </summary>
    private ListUnitSystem WdsUnitSystem { get; }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Processing;

    /// <summary>
    /// Like every property below, the setter returns early when Equals reports the value unchanged,
    /// so PropertyChanged is raised only on a real change. For types that don't override Equals,
    /// that check is reference equality.
    /// </summary>
    public IControlUserSetting? ProcessingUserSetting
    {
        get => _processingUserSetting;
        set
        {
            if (Equals(_processingUserSetting, value)) return;
            _processingUserSetting = value;
            OnPropertyChanged();
        }
    }

    public INorrorelFormContext? OptionViewContext
    {
        get => _optionViewContext;
        set
        {
            if (Equals(_optionViewContext, value)) return;
            _optionViewContext = value;
            OnPropertyChanged();
        }
    }

    public INorrorelGridContext? NavigationGridContext
    {
        get => _navigationGridContext;
        set
        {
            if (Equals(_navigationGridContext, value)) return;
            _navigationGridContext = value;
            OnPropertyChanged();
        }
    }

    public INorrorelGridContext? ProcessingGridContext
    {
        get => _processingGridContext;
        set
        {
            if (Equals(_processingGridContext, value)) return;
            _processingGridContext = value;
            OnPropertyChanged();
        }
    }

    public List<NorrorelDomainType>? OptionViewDomainTypes
    {
        get => _optionViewDomainTypes;
        set
        {
            if (Equals(_optionViewDomainTypes, value)) return;
            _optionViewDomainTypes = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The current view name, matched by the switches further down against the member names
    /// Customer, Nutrient and Ingredient. The check is an ordinal string comparison, so a case
    /// difference counts as a change.
    /// </summary>
    public string? ViewOptionName
    {
        get => _viewOptionName;
        set
        {
            if (string.Equals(_viewOptionName, value, StringComparison.Ordinal)) return;
            _viewOptionName = value;
            OnPropertyChanged();
        }
    }

    public bool VisibleColumnOnProduct
    {
        get => _visibleColumnOnProduct;
        set
        {
            if (_visibleColumnOnProduct == value) return;
            _visibleColumnOnProduct = value;
            OnPropertyChanged();
        }
    }

    public bool VisibleColumnOnDm
    {
        get => _visibleColumnOnDm;
        set
        {
            if (_visibleColumnOnDm == value) return;
            _visibleColumnOnDm = value;
            OnPropertyChanged();
        }
    }

    public ICommand? ResetOverlaysCommand
    {
        get => _resetOverlaysCommand;
        set
        {
            if (Equals(_resetOverlaysCommand, value)) return;
            _resetOverlaysCommand = value;
            OnPropertyChanged();
        }
    }

    private NorrorelGridContext<ListCustomer>? CustomerNavigationGridContext
    {
        get => _customerNavigationGridContext;
        set
        {
            if (Equals(_customerNavigationGridContext, value)) return;
            _customerNavigationGridContext = value;
            OnPropertyChanged();
        }
    }

    private NorrorelGridContext<ListNutrient>? NutrientNavigationGridContext
    {
        get => _nutrientNavigationGridContext;
        set
        {
            if (Equals(_nutrientNavigationGridContext, value)) return;
            _nutrientNavigationGridContext = value;
            OnPropertyChanged();
        }
    }

    private NorrorelGridContext<ListIngredient>? IngredientNavigationGridContext
    {
        get => _ingredientNavigationGridContext;
        set
        {
            if (Equals(_ingredientNavigationGridContext, value)) return;
            _ingredientNavigationGridContext = value;
            OnPropertyChanged();
        }
    }

    public List<ListCustomer> SelectedCustomers
    {
        get => _selectedCustomers;
        set
        {
            if (Equals(_selectedCustomers, value)) return;
            _selectedCustomers = value;
            OnPropertyChanged();
        }
    }

    public List<ListNutrient> SelectedNutrients
    {
        get => _selectedNutrients;
        set
        {
            if (Equals(_selectedNutrients, value)) return;
            _selectedNutrients = value;
            OnPropertyChanged();
        }
    }

    public List<ListIngredient> SelectedIngredients
    {
        get => _selectedIngredients;
        set
        {
            if (Equals(_selectedIngredients, value)) return;
            _selectedIngredients = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The per-customer grid reads this through its DynamicFixedFilter delegate, so assigning a new
    /// filter is what narrows that grid to one customer.
    /// </summary>
    public NorrorelFilter<CustomerAnalysisOverlayByNutrientRow> CustomerFilter
    {
        get => _customerFilter;
        set
        {
            if (Equals(_customerFilter, value)) return;
            _customerFilter = value;
            OnPropertyChanged();
        }
    }

    public NorrorelFilter<CustomerAnalysisOverlayRow> NutrientFilter
    {
        get => _nutrientFilter;
        set
        {
            if (Equals(_nutrientFilter, value)) return;
            _nutrientFilter = value;
            OnPropertyChanged();
        }
    }

    public NorrorelFilter<CustomerAnalysisOverlayRow> IngredientFilter
    {
        get => _ingredientFilter;
        set
        {
            if (Equals(_ingredientFilter, value)) return;
            _ingredientFilter = value;
            OnPropertyChanged();
        }
    }

    private NorrorelGridContext<CustomerAnalysisOverlayByNutrientRow>? ViewPerCustomerGridContext
    {
        get => _viewPerCustomerGridContext;
        set
        {
            if (Equals(_viewPerCustomerGridContext, value)) return;
            _viewPerCustomerGridContext = value;
            OnPropertyChanged();
        }
    }

    private NorrorelGridContext<AnalysisOverlayRow>? ViewPerNutrientGridContext
    {
        get => _viewPerNutrientGridContext;
        set
        {
            if (Equals(_viewPerNutrientGridContext, value)) return;
            _viewPerNutrientGridContext = value;
            OnPropertyChanged();
        }
    }

    private NorrorelGridContext<AnalysisOverlayRow>? ViewPerIngredientGridContext
    {
        get => _viewPerIngredientGridContext;
        set
        {
            if (Equals(_viewPerIngredientGridContext, value)) return;
            _viewPerIngredientGridContext = value;
            OnPropertyChanged();
        }
    }
    
    /// <summary>
    /// Holds the rows shown by the per-nutrient and per-ingredient grids; each row carries overlay
    /// values keyed by customer id.
    /// </summary>
    public List<AnalysisOverlayRow> ValuesByCustomerRows
    {
        get => _valuesByCustomerRows;
        set
        {
            if (Equals(_valuesByCustomerRows, value)) return;
            _valuesByCustomerRows = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Holds the rows shown by the per-customer grid; each row carries an ingredient, a CustomerId
    /// and overlay values keyed by nutrient id.
    /// </summary>
    public List<CustomerAnalysisOverlayByNutrientRow> ValuesByNutrientRows
    {
        get => _valuesByNutrientRows;
        set
        {
            if (Equals(_valuesByNutrientRows, value)) return;
            _valuesByNutrientRows = value;
            OnPropertyChanged();
        }
    }

    
    /// <summary>
    /// The constructor only prepares settings and the command; the grids are built later, in
    /// OnInitialized and OnActivated.
    /// </summary>
    public IngredientCustomerOverlayAnalysisProcessingViewModel(SharedBatchProcessingIngredientCustomerAnalysis sharedState)
    {
        SharedState = sharedState;
        _applicationSettings = new ApplicationSettings(ApplicationServices.ClientContext);
        // The processing page setting is keyed by the Ingredient domain, the Nutrient domain and
        // the Customer overlay type, so it is kept apart from other batch processing pages.
        ProcessingUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey
            .GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.Ingredient.Name,
                BestmixDomainType.Nutrient.Name, BestmixOverlayType.Customer.Name));

        // Lists the three views, in the order the lookup offers them. The first one is the view
        // shown on entry.
        OptionViewDomainTypes = new List<NorrorelDomainType>()
        {
            BestmixDomainType.Customer,
            BestmixDomainType.Nutrient,
            BestmixDomainType.Ingredient
        };

        // When no preference is stored, the code falls back to showing both the on-product and the
        // dry-matter columns.
        var analysisValuesGridPref = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_ShowAnalysisValuesName.Name);
        if (analysisValuesGridPref == null)
            analysisValuesGridPref = BestmixShowAnalysisValues.OnProductAndDm.Name;

        // These two flags are fixed here and read only while the processing grids are built. If
        // both are false, the nutrient and customer bands get no value columns at all.
        VisibleColumnOnProduct = BestmixShowAnalysisValues.ShowAnalysisValueOnProduct(analysisValuesGridPref);
        VisibleColumnOnDm = BestmixShowAnalysisValues.ShowAnalysisValueOnDm(analysisValuesGridPref);
        
        WdsUnitSystem = new WorkingDataSet(ClientContext).UnitSystem;
        // Wraps ResetOverlays as a command; the confirmation dialog and error handling live inside
        // that method.
        ResetOverlaysCommand =
            CommandBuilder.Create(ResetOverlays);
    }

    /// <summary>
    /// Order matters here: the view name must be set first, and all three navigation grids must
    /// exist, before SetNavigationGridContext picks one. Otherwise NavigationGridContext stays
    /// null.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        CreateOptionViewContext();
        CreateCustomerNavigationGridContext();
        CreateNutrientNavigationGridContext();
        CreateIngredientNavigationGridContext();
        SetNavigationGridContext();
    }

    /// <summary>
    /// This method does real work only when the shared state flags pending changes, so returning to
    /// the page without changes keeps the current grids and rows.
    /// </summary>
    public override async Task OnActivated()
    {
        await base.OnActivated();
        // Clearing the flag before the await stops re-entrant activations from repeating the load.
        if (SharedState.HasPendingChanges)
        {
            SharedState.HasPendingChanges = false;
            // Customers are stored at Index3, nutrients at Index2 and ingredients at Main in the
            // shared configuration.
            SelectedCustomers = SharedState.Configuration.GetEntities<ListCustomer>(ConfigurationObjectIndex.Index3);
            SelectedNutrients = SharedState.Configuration.GetEntities<ListNutrient>(ConfigurationObjectIndex.Index2);
            SelectedIngredients = SharedState.Configuration.GetEntities<ListIngredient>(ConfigurationObjectIndex.Main);

            // Resets the filter for the current view to the first entity of the new selection, or
            // to an empty filter if the selection is empty. This needs the navigation grids from
            // OnInitialized.
            PreSelectFirstNavigationItem();
            // Must finish before the grids below are rebuilt, because their cell bindings index
            // the loaded rows' overlay dictionaries by the selected ids.
            await GetBatchProcessingRows();
            // Cleared again after the await, so a flag raised while rows were loading is
            // discarded.
            SharedState.HasPendingChanges = false;
            // Tells the other pages that the values may differ from what they last showed.
            SharedState.ValuesChanged = true;
            // All three processing grids are rebuilt, because their bands and columns come from
            // the current selected nutrients and customers. Then the grid for the active view is
            // attached.
            CreateViewPerCustomerGridContext();
            CreateViewPerNutrientGridContext();
            CreateViewPerIngredientGridContext();
            SetProcessingGridContext();
        }
    }

    /// <summary>
    /// With an equation preview page in the wizard, moving on is allowed only when no changes are
    /// pending; without that page, the base rule applies.
    /// </summary>
    public override async Task<bool> EvaluatePage()
    {
        if (Wizard.HasPage<IngredientEquationPreviewViewModel>())
            return !SharedState.HasPendingChanges;
        return await base.EvaluatePage();
    }

    /// <summary>
    /// The helper returns a tuple of nutrient-keyed rows and customer-keyed rows for the
    /// configuration.
    /// </summary>
    private async Task GetBatchProcessingRows()
    {
        var (valuesByNutrient, valuesByCustomer) =
            await BatchProcessingIngredientOverlayAnalysisHelper.GetIngredientOverlayAnalysisRows(SharedState
                .Configuration);

        // The existing list instances are refilled in place rather than replaced, so the grids'
        // DynamicItems delegates keep returning the same lists and these properties raise no
        // PropertyChanged.
        ValuesByNutrientRows.Clear();
        ValuesByCustomerRows.Clear();
        ValuesByNutrientRows.AddRange(valuesByNutrient);
        ValuesByCustomerRows.AddRange(valuesByCustomer);
    }

    /// <summary>
    /// Asks for confirmation first and does nothing unless the answer is Yes. A NorrorelException
    /// from the reset is passed to the exception handler rather than thrown, so the command never
    /// fails the UI.
    /// </summary>
    private void ResetOverlays()
    {
        try
        {
            if (DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ResetOverlaysOfAllNutrients,
                    BestmixToken.UILabel_ResetOverlays, MsgBoxButton.YesNo, MsgBoxImage.Question) == true)
            {
                using (WaitCursor.CreateWaitCursor())
                using (new BusyIndicator(this))
                {
                    // The helper resets overlays for the whole batch and returns updated rows.
                    // They are copied into the existing row objects, not swapped in, so the grids
                    // keep their items.
                    var (valuesByNutrient, valuesByCustomer) =  BatchProcessingIngredientOverlayAnalysisHelper.BatchResetOverlays();
                    SharedState.ValuesChanged = true;

                    // Every current row is indexed by DomainKey. ToDictionary needs those keys to
                    // be unique, and each returned row must match one of them, because the lookup
                    // result is dereferenced with the null-forgiving operator.
                    var dtosByNutrientCustomerKey =
                        ValuesByCustomerRows.ToDictionary(r => r.DomainKey);
                    
                    var dtosByCustomerIngredientKey =
                        ValuesByNutrientRows.ToDictionary(r => r.DomainKey);
                    
                    foreach (var valuesByCustomerRow in valuesByCustomer)
                    {
                        dtosByNutrientCustomerKey.GetValueForKey(valuesByCustomerRow.DomainKey)!
                            .OverwriteFrom(valuesByCustomerRow);
                    }

                    foreach (var valuesByNutrientRow in valuesByNutrient)
                    {
                        dtosByCustomerIngredientKey.GetValueForKey(valuesByNutrientRow.DomainKey)!.OverwriteFrom(valuesByNutrientRow);
                    }

                }
            }
        }
        catch (NorrorelException ex)
        {
            ExceptionHandler.Handle(ex);
        }
    }

    #region View Options

    /// <summary>
    /// Creates the View per lookup bound to ViewOptionName. Choosing a value in it calls
    /// ViewChanged.
    /// </summary>
    private void CreateOptionViewContext()
    {
        // Starts on the first option, Customer, so the switches select the customer grids until
        // the user picks another view.
        ViewOptionName = OptionViewDomainTypes!.First().Name;
        
        var optionViewContext = new NorrorelFormContext2<IngredientCustomerOverlayAnalysisProcessingViewModel>(this);
        optionViewContext.AddFieldEnumLookup(BestmixToken.UILabel_ViewPer, x => x.ViewOptionName, OptionViewDomainTypes!, ViewChanged,
            displayWidth: DisplayWidth.XXLarge);
        optionViewContext.LabelWidth = 100;
        OptionViewContext = optionViewContext;
    }

    /// <summary>
    /// The order is: set the name, attach the matching navigation and processing grids, then
    /// preselect the first entity. That last step sets that view's filter. Before the first
    /// activation with pending changes, the processing grids are still null, so
    /// ProcessingGridContext becomes null.
    /// </summary>
    private Task ViewChanged(string viewOptionName)
    {
        ViewOptionName = viewOptionName;
        SetNavigationGridContext();
        SetProcessingGridContext();
        PreSelectFirstNavigationItem();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Only the filter of the active view is reset; the other two views keep their last filters
    /// until they become active.
    /// </summary>
    private void PreSelectFirstNavigationItem()
    {
        switch (ViewOptionName)
        {
            case nameof(BestmixDomainType.Customer):
            {
                var firstCustomer = SelectedCustomers.FirstOrDefault();
                // The chained assignment sets SelectedItem first and gives CurrentItem the same
                // value; both become null when the selection is empty.
                CustomerNavigationGridContext!.CurrentItem = CustomerNavigationGridContext!.SelectedItem =
                    firstCustomer;
                // An empty selection yields a filter with no condition; otherwise the filter keeps
                // rows whose CustomerId equals the first customer's Id. For example, customers
                // [12, 40] give CustomerId == 12.
                CustomerFilter = firstCustomer == null
                    ? new NorrorelFilter<CustomerAnalysisOverlayByNutrientRow>()
                    : new NorrorelFilter<CustomerAnalysisOverlayByNutrientRow>(x => x.CustomerId, NorrorelFilterOperator.Eq,
                        firstCustomer.Id);
                break;
            }
            case nameof(BestmixDomainType.Nutrient):
            {
                var firstNutrient = SelectedNutrients.FirstOrDefault();
                NutrientNavigationGridContext!.CurrentItem = NutrientNavigationGridContext!.SelectedItem =
                    firstNutrient;
                NutrientFilter = firstNutrient == null
                    ? new NorrorelFilter<CustomerAnalysisOverlayRow>()
                    : new NorrorelFilter<CustomerAnalysisOverlayRow>(x => x.NutrientId, NorrorelFilterOperator.Eq,
                        firstNutrient.Id);
                break;
            }
            case nameof(BestmixDomainType.Ingredient):
            {
                var firstIngredient = SelectedIngredients.FirstOrDefault();
                IngredientNavigationGridContext!.CurrentItem = IngredientNavigationGridContext!.SelectedItem =
                    firstIngredient;
                IngredientFilter = firstIngredient == null
                    ? new NorrorelFilter<CustomerAnalysisOverlayRow>()
                    : new NorrorelFilter<CustomerAnalysisOverlayRow>(x => x.IngredientId, NorrorelFilterOperator.Eq,
                        firstIngredient.Id);
                break;
            }
        }
    }

    /// <summary>
    /// Clearing to null first means a PropertyChanged is raised even when the same grid is chosen
    /// again. It also leaves null when the view name matches none of the cases.
    /// </summary>
    private void SetNavigationGridContext()
    {
        NavigationGridContext = null;
        switch (ViewOptionName)
        {
            case nameof(BestmixDomainType.Customer):
                NavigationGridContext = CustomerNavigationGridContext;
                break;
            case nameof(BestmixDomainType.Nutrient):
                NavigationGridContext = NutrientNavigationGridContext;
                break;
            case nameof(BestmixDomainType.Ingredient):
                NavigationGridContext = IngredientNavigationGridContext;
                break;
        }
    }
    
    #endregion

    private void CreateCustomerNavigationGridContext()
    {
        // The items delegate reads SelectedCustomers on each call, so the replacement of that list
        // in OnActivated is picked up by the grid.
        CustomerNavigationGridContext =
            CommonGridContexts.CreateEntityNavigationGridContext(() => SelectedCustomers);

        // Selecting a customer replaces the per-customer grid's fixed filter with an equality on
        // that customer's Id.
        CustomerNavigationGridContext.SelectedItemChanged = customer =>
        {
            CustomerFilter = new NorrorelFilter<CustomerAnalysisOverlayByNutrientRow>(x => x.CustomerId,
                NorrorelFilterOperator.Eq, customer.Id);
            return Task.CompletedTask;
        };
    }

    private void CreateNutrientNavigationGridContext()
    {
        // Uses the navigation grid variant that also shows each nutrient's unit; the selected
        // nutrient sets NutrientFilter on NutrientId.
        NutrientNavigationGridContext =
            CommonGridContexts.CreateEntityWithUnitNavigationGridContext(() => SelectedNutrients);

        NutrientNavigationGridContext.SelectedItemChanged = nutrient =>
        {
            NutrientFilter = new NorrorelFilter<CustomerAnalysisOverlayRow>(x => x.NutrientId, NorrorelFilterOperator.Eq,
                nutrient.Id);
            return Task.CompletedTask;
        };
    }

    private void CreateIngredientNavigationGridContext()
    {
        IngredientNavigationGridContext =
            CommonGridContexts.CreateEntityNavigationGridContext(() => SelectedIngredients);

        IngredientNavigationGridContext.SelectedItemChanged = ingredient =>
        {
            IngredientFilter = new NorrorelFilter<CustomerAnalysisOverlayRow>(x => x.IngredientId, NorrorelFilterOperator.Eq,
                ingredient.Id);
            return Task.CompletedTask;
        };
    }

    /// <summary>
    /// Mirrors SetNavigationGridContext: clearing to null first always raises a change and leaves
    /// null for an unmatched view name.
    /// </summary>
    private void SetProcessingGridContext()
    {
        ProcessingGridContext = null;
        switch (ViewOptionName)
        {
            case nameof(BestmixDomainType.Customer):
                ProcessingGridContext = ViewPerCustomerGridContext;
                break;
            case nameof(BestmixDomainType.Nutrient):
                ProcessingGridContext = ViewPerNutrientGridContext;
                break;
            case nameof(BestmixDomainType.Ingredient):
                ProcessingGridContext = ViewPerIngredientGridContext;
                break;
        }
    }

    /// <summary>
    /// Builds the per-customer grid. It has one row per ingredient of the filtered customer and one
    /// band per selected nutrient, holding up to two editable value columns.
    /// </summary>
    private void CreateViewPerCustomerGridContext()
    {
        var gridContext = new NorrorelGridContext<CustomerAnalysisOverlayByNutrientRow>()
        {
            GridBands = new ()
        };

        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Ingredient.Code);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Ingredient.DescriptionText);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Ingredient.ExtendedDescriptionText).WithIsVisible(false);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Ingredient.Folder.DisplayValue);

        // The status column is added only when statuses are enabled, so the fixed band has four or
        // five label columns, one or two of them hidden.
        if (_applicationSettings.UseStatuses)
        {
            gridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Ingredient.Status.DescriptionOrNoDescription)
                .WithIsVisible(false);
        }

        // Every label column built so far goes into this fixed, unmovable band without a caption.
        // The nutrient bands added below are dynamic.
        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken)
            .WithAllowMoving(false)
            .WithIsFixed(true);

        gridContext.GridFields.ForEach(x => x.Band = emptyBand);
        gridContext.GridBands.Add(emptyBand);

        // Example: with two nutrients and both visibility flags on, the grid gets the fixed band
        // plus two nutrient bands, each with an on-product and a dry-matter column, making four
        // numeric columns.
        foreach (var nutrient in SelectedNutrients)
        {
            // The id is copied to a local so each column's lambdas index OverlaysByNutrientId with
            // their own nutrient. Every displayed row must contain that key, since the indexer is
            // used directly.
            var nutrientId = nutrient.Id;
            // The band caption is the nutrient code, description and weight base unit joined by "
            // - ", built as plain text rather than a translation token.
            var key =
                $"{nutrient.Code} - {nutrient.DescriptionOrNoDescription} - {WdsUnitSystem.GetFormatter(nutrient.Id).WeightBaseUnit.DescriptionOrNoDescription}";

            var band = new NorrorelGridBand(NorrorelTranslateToken.FromText(key))
                .WithAllowMoving(false)
                .WithIsDynamic(true);

            gridContext.GridBands.Add(band);

            if (VisibleColumnOnProduct)
            {
                // Wires value, read-only state and decimals per cell. Edits route to
                // ValueEditedFromViewPerCustomer with the analysis base and the nutrient, and the
                // decorator colours the cell by its overlay mode.
                gridContext.AddFieldNumeric(BestmixToken.Field_ValueOnProduct,
                        x => x.OverlaysByNutrientId[nutrientId].CurrentValueOnProduct,
                        x => x.OverlaysByNutrientId[nutrientId].IsReadonly,
                        x => x.OverlaysByNutrientId[nutrientId].NumberOfDecimals,
                        x => ValueEditedFromViewPerCustomer(x, BestmixAnalysisBase.OnProduct.Name,
                            nutrientId))
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithBand(band)
                    .WithDecorator<CustomerAnalysisOverlayByNutrientRow>(x => ValueDecorator(x.CurrentRow.OverlaysByNutrientId[nutrientId],
                        BestmixAnalysisBase.OnProduct.Name))
                    .WithAutomationId($"{nameof(CustomerAnalysisOverlayByNutrientRow.OverlaysByNutrientId)}.{nutrient.Code}.{nameof(AnalysisOverlayValue.CurrentValueOnProduct)}");
            }

            if (VisibleColumnOnDm)
            {
                gridContext.AddFieldNumeric(BestmixToken.Field_ValueOnDryMatter,
                        x => x.OverlaysByNutrientId[nutrientId].CurrentValueOnDryMatter,
                        x => x.OverlaysByNutrientId[nutrientId].IsReadonly,
                        x => x.OverlaysByNutrientId[nutrientId].NumberOfDecimals,
                        x => ValueEditedFromViewPerCustomer(x, BestmixAnalysisBase.OnDryMatter.Name,
                            nutrientId))
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithBand(band)
                    .WithDecorator<CustomerAnalysisOverlayByNutrientRow>(x => ValueDecorator(x.CurrentRow.OverlaysByNutrientId[nutrientId],
                        BestmixAnalysisBase.OnDryMatter.Name))
                    .WithAutomationId($"{nameof(CustomerAnalysisOverlayByNutrientRow.OverlaysByNutrientId)}.{nutrient.Code}.{nameof(AnalysisOverlayValue.CurrentValueOnDryMatter)}");
            }
        }

        gridContext.ShowAutoFilterRow = true;
        // Rows come from the nutrient-keyed list and are narrowed by CustomerFilter; both are read
        // through delegates, so later changes to either are seen by the grid.
        gridContext.DynamicItems = () => ValuesByNutrientRows;
        gridContext.DynamicFixedFilter = () => CustomerFilter;
        gridContext.UserSettings =
            UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey
                .IngredientOverlay_BatchProcessing_AnalysisPerOverlay_Grid);

        ViewPerCustomerGridContext = gridContext;
    }

    /// <summary>
    /// Handles edits in one per-customer column. The nutrient and analysis base are fixed by the
    /// column, so each edited cell is a different ingredient row, and each becomes its own
    /// IngredientIdValueArg with a single value.
    /// </summary>
    private Task ValueEditedFromViewPerCustomer(List<RowCellValue> listRowCell, string analysisBaseName, int nutrientId)
    {
        var ingredientIds = listRowCell.Select(x => ((CustomerAnalysisOverlayByNutrientRow)x.CurrentRow).IngredientId)
            .ToList();

        // CellValue is cast to double?, so each edited cell must hold a boxed double or null; null
        // is passed on as the edit value.
        var editArgs = listRowCell.Select(x => new SetIngredientAnalysisValuesBatchProcessingArg.IngredientIdValueArg()
        {
            IngredientId = ((CustomerAnalysisOverlayByNutrientRow)x.CurrentRow).IngredientId,
            ValueArgs = new()
            {
                new SetIngredientAnalysisValuesBatchProcessingArg.ValueArg()
                {
                    NutrientId = nutrientId,
                    EditValue = (double?)x.CellValue
                }
            }
        }).ToList();

        // The customer comes from the first edited row, so all edited rows are assumed to belong
        // to one customer, as the fixed CustomerId filter arranges. An empty cell list would make
        // First throw.
        var cmd = new SetIngredientAnalysisValuesBatchProcessingArg(
            ((CustomerAnalysisOverlayByNutrientRow)listRowCell.First().CurrentRow).CustomerId, analysisBaseName,
            editArgs);

        // The helper returns updated rows for both lists. Only rows of the edited ingredients are
        // indexed below, so any returned row must belong to one of them.
        var (returnValueByNutrient, returnValueByCustomer) =
            BatchProcessingIngredientOverlayAnalysisHelper.SetBatchNutrientValueForIngredientCustomerOverlay(cmd);

        var dtosByNutrientCustomerKey =
            ValuesByCustomerRows.Where(r => ingredientIds.Contains(r.IngredientId)).ToDictionary(r => r.DomainKey);
        
        var dtosByCustomerIngredientKey =
            ValuesByNutrientRows.Where(r => ingredientIds.Contains(r.IngredientId)).ToDictionary(r => r.DomainKey);

        foreach (var valuesByCustomerRow in returnValueByCustomer)
        {
            dtosByNutrientCustomerKey.GetValueForKey(valuesByCustomerRow.DomainKey)!
                .OverwriteFrom(valuesByCustomerRow);
        }

        foreach (var valuesByNutrient in returnValueByNutrient)
        {
            dtosByCustomerIngredientKey.GetValueForKey(valuesByNutrient.DomainKey)!.OverwriteFrom(valuesByNutrient);
        }

        // Tells the other wizard pages that values changed. The updated rows were already copied
        // into place above.
        SharedState.ValuesChanged = true;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Builds the per-nutrient grid. It has one row per ingredient for the filtered nutrient, with
    /// ingredient label columns and one band per selected customer.
    /// </summary>
    private void CreateViewPerNutrientGridContext()
    {
        var gridContext = new NorrorelGridContext<AnalysisOverlayRow>()
        {
            GridBands = new ()
        };

        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Ingredient.Code);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Ingredient.DescriptionText);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Ingredient.ExtendedDescriptionText).WithIsVisible(false);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Ingredient.Folder.DisplayValue);

        if (_applicationSettings.UseStatuses)
        {
            gridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Ingredient.Status.DescriptionOrNoDescription)
                .WithIsVisible(false);
        }

        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken)
            .WithAllowMoving(false)
            .WithIsFixed(true);

        gridContext.GridFields.ForEach(x => x.Band = emptyBand);
        gridContext.GridBands.Add(emptyBand);

        foreach (var customer in SelectedCustomers)
        {
            var customerId = customer.Id;
            var key = customer.Code + " - " + customer.DescriptionOrNoDescription;

            var band = new NorrorelGridBand(NorrorelTranslateToken.FromText(key))
                .WithAllowMoving(false)
                .WithIsDynamic(true);

            gridContext.GridBands.Add(band);

            // Unlike the per-customer grid, these columns are not marked unsortable or unmovable.
            // Decimals come from the row itself, and edits go to ValueEdited with the column's
            // customer id.
            if (VisibleColumnOnProduct)
            {
                gridContext.AddFieldNumeric(BestmixToken.Field_ValueOnProduct,
                        x => x.OverlaysByOverlayEntityId[customerId].CurrentValueOnProduct,
                        x => x.OverlaysByOverlayEntityId[customerId].IsReadonly,
                        x => x.NumberOfDecimals,
                        x => ValueEdited(x, BestmixAnalysisBase.OnProduct.Name, customerId))
                    .WithBand(band)
                    .WithDecorator<CustomerAnalysisOverlayRow>(x => ValueDecorator(x.CurrentRow.OverlaysByCustomerId[customerId],
                        BestmixAnalysisBase.OnProduct.Name))
                    .WithAutomationId($"{nameof(CustomerAnalysisOverlayRow.OverlaysByCustomerId)}.{customer.Code}.{nameof(AnalysisOverlayValue.CurrentValueOnProduct)}");
            }

            if (VisibleColumnOnDm)
            {
                gridContext.AddFieldNumeric(BestmixToken.Field_ValueOnDryMatter,
                        x => x.OverlaysByOverlayEntityId[customerId].CurrentValueOnDryMatter,
                        x => x.OverlaysByOverlayEntityId[customerId].IsReadonly,
                        x => x.NumberOfDecimals,
                        x => ValueEdited(x, BestmixAnalysisBase.OnDryMatter.Name, customerId))
                    .WithBand(band)
                    .WithDecorator<CustomerAnalysisOverlayRow>(x => ValueDecorator(x.CurrentRow.OverlaysByCustomerId[customerId],
                        BestmixAnalysisBase.OnDryMatter.Name))
                    .WithAutomationId($"{nameof(CustomerAnalysisOverlayRow.OverlaysByCustomerId)}.{customer.Code}.{nameof(AnalysisOverlayValue.CurrentValueOnDryMatter)}");
            }
        }

        gridContext.ShowAutoFilterRow = true;
        // Rows come from the customer-keyed list, narrowed by NutrientFilter; the per-ingredient
        // grid shares this list under a different filter.
        gridContext.DynamicItems = () => ValuesByCustomerRows;
        gridContext.DynamicFixedFilter = () => NutrientFilter;
        gridContext.UserSettings =
            UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey
                .IngredientOverlay_BatchProcessing_AnalysisPerNutrient_Grid);

        ViewPerNutrientGridContext = gridContext;
    }

    /// <summary>
    /// Builds the per-ingredient grid. It has one row per nutrient for the filtered ingredient,
    /// with nutrient label columns, a unit column and one band per selected customer.
    /// </summary>
    private void CreateViewPerIngredientGridContext()
    {
        var gridContext = new NorrorelGridContext<AnalysisOverlayRow>()
        {
            GridBands = new ()
        };

        // The label columns describe the nutrient rather than the ingredient, and no status column
        // is added here.
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.DescriptionText);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Nutrient.ExtendedDescriptionText).WithIsVisible(false);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Nutrient.Folder.DisplayValue);
        gridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.WeightBaseUnitDescription);

        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken)
            .WithAllowMoving(false)
            .WithIsFixed(true);

        gridContext.GridFields.ForEach(x => x.Band = emptyBand);
        gridContext.GridBands.Add(emptyBand);

        foreach (var customer in SelectedCustomers)
        {
            var customerId = customer.Id;
            var key = customer.Code + " - " + customer.DescriptionOrNoDescription;

            var band = new NorrorelGridBand(NorrorelTranslateToken.FromText(key))
                .WithAllowMoving(false)
                .WithIsDynamic(true);

            gridContext.GridBands.Add(band);

            if (VisibleColumnOnProduct)
            {
                gridContext.AddFieldNumeric(BestmixToken.Field_ValueOnProduct,
                        x => x.OverlaysByOverlayEntityId[customerId].CurrentValueOnProduct,
                        x => x.OverlaysByOverlayEntityId[customerId].IsReadonly,
                        x => x.NumberOfDecimals,
                        x => ValueEdited(x, BestmixAnalysisBase.OnProduct.Name, customerId))
                    .WithBand(band)
                    .WithDecorator<CustomerAnalysisOverlayRow>(x => ValueDecorator(x.CurrentRow.OverlaysByCustomerId[customerId],
                        BestmixAnalysisBase.OnProduct.Name))
                    .WithAutomationId($"{nameof(CustomerAnalysisOverlayRow.OverlaysByCustomerId)}.{customer.Code}.{nameof(AnalysisOverlayValue.CurrentValueOnProduct)}");
            }

            if (VisibleColumnOnDm)
            {
                gridContext.AddFieldNumeric(BestmixToken.Field_ValueOnDryMatter,
                        x => x.OverlaysByOverlayEntityId[customerId].CurrentValueOnDryMatter,
                        x => x.OverlaysByOverlayEntityId[customerId].IsReadonly,
                        x => x.NumberOfDecimals,
                        x => ValueEdited(x, BestmixAnalysisBase.OnDryMatter.Name, customerId))
                    .WithBand(band)
                    .WithDecorator<CustomerAnalysisOverlayRow>(x => ValueDecorator(x.CurrentRow.OverlaysByCustomerId[customerId],
                        BestmixAnalysisBase.OnDryMatter.Name))
                    .WithAutomationId($"{nameof(CustomerAnalysisOverlayRow.OverlaysByCustomerId)}.{customer.Code}.{nameof(AnalysisOverlayValue.CurrentValueOnDryMatter)}");
            }
        }

        gridContext.ShowAutoFilterRow = true;
        gridContext.DynamicItems = () => ValuesByCustomerRows;
        // Same row list as the per-nutrient grid, but filtered on IngredientId, so switching views
        // only changes the fixed filter and the columns.
        gridContext.DynamicFixedFilter = () => IngredientFilter;
        gridContext.UserSettings =
            UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey
                .IngredientOverlay_BatchProcessing_AnalysisPerIngredient_Grid);

        ViewPerIngredientGridContext = gridContext;
    }

    /// <summary>
    /// Returns a fresh decoration for each cell; with neither overlay flag set, no background
    /// colour is assigned.
    /// </summary>
    private NorrorelGridCellDecoration ValueDecorator(AnalysisOverlayValue overlayValue, string analysisBaseName)
    {
        var decoration = new NorrorelGridCellDecoration();

        // Any base name other than the on-product name selects the dry-matter mode.
        var overlayMode = analysisBaseName == BestmixAnalysisBase.OnProduct.Name
            ? overlayValue.OverlayModeOnProduct
            : overlayValue.OverlayModeOnDryMatter;

        // The mode is tested as flags, and Overlay is checked first, so a value flagged both
        // Overlay and Inherited is coloured yellow, not dark orange.
        if (overlayMode.HasFlag(AnalysisOverlayMode.Overlay))
        {
            decoration.BackgroundColor = BestmixColor.GridCellColorYellow;
        }
        else if (overlayMode.HasFlag(AnalysisOverlayMode.Inherited))
        {
            decoration.BackgroundColor = BestmixColor.GridCellColorDarkOrange;
        }

        return decoration;
    }

    /// <summary>
    /// Handles edits in the per-nutrient and per-ingredient grids. The customer comes from the
    /// column, while the ingredient and nutrient come from each edited row.
    /// </summary>
    private Task ValueEdited(List<RowCellValue> listRowCell, string analysisBaseName, int customerId)
    {
        var ingredientIds = listRowCell
            .Select(x => ((CustomerAnalysisOverlayRow)x.CurrentRow).IngredientId)
            .ToList();

        // Cells are grouped by ingredient. In the per-ingredient view, three edited nutrient rows
        // of one ingredient give one entry with three values. In the per-nutrient view, three
        // ingredient rows give three entries with one value each. Each CellValue must be a boxed
        // double or null for the cast.
        var editArgs = listRowCell
            .GroupBy(x => ((CustomerAnalysisOverlayRow)x.CurrentRow).IngredientId)
            .Select(group => new SetIngredientAnalysisValuesBatchProcessingArg.IngredientIdValueArg()
            {
                IngredientId = ((CustomerAnalysisOverlayRow)group.First().CurrentRow).IngredientId,
                ValueArgs = group
                    .Select(x => new SetIngredientAnalysisValuesBatchProcessingArg.ValueArg()
                    {
                        NutrientId = ((CustomerAnalysisOverlayRow)x.CurrentRow).NutrientId,
                        EditValue = (double?)x.CellValue
                    })
                    .ToList()
            })
            .ToList();
        
        // The command carries the column's customer id and analysis base. The helper applies it
        // and returns the changed rows of both lists.
        var cmd = new SetIngredientAnalysisValuesBatchProcessingArg(customerId, analysisBaseName, editArgs);

        var (returnValueByNutrient, returnValueByCustomer) =
            BatchProcessingIngredientOverlayAnalysisHelper.SetBatchNutrientValueForIngredientCustomerOverlay(cmd);

        // As in the per-customer edit, only rows of the edited ingredients are indexed, and each
        // returned row must have a matching DomainKey.
        var dtosByNutrientCustomerKey =
            ValuesByCustomerRows.Where(r => ingredientIds.Contains(r.IngredientId)).ToDictionary(r => r.DomainKey);
        
        var dtosByCustomerIngredientKey =
            ValuesByNutrientRows.Where(r => ingredientIds.Contains(r.IngredientId)).ToDictionary(r => r.DomainKey);

        foreach (var valuesByCustomerRow in returnValueByCustomer)
        {
            dtosByNutrientCustomerKey.GetValueForKey(valuesByCustomerRow.DomainKey)!
                .OverwriteFrom(valuesByCustomerRow);
        }

        foreach (var valuesByNutrient in returnValueByNutrient)
        {
            dtosByCustomerIngredientKey.GetValueForKey(valuesByNutrient.DomainKey)!.OverwriteFrom(valuesByNutrient);
        }

        SharedState.ValuesChanged = true;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Finishing the wizard means saving: the bool from Save is returned as the finish result.
    /// </summary>
    public Task<bool> OnFinish() => Save();

    public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.UILabel_Processing;
    public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_Save;
    /// <summary>
    /// FinishFast is false and CanSave is always true, so the page never blocks saving on its own
    /// state.
    /// </summary>
    public bool FinishFast => false;

    public bool CanSave => true;

    /// <summary>
    /// Saving is done entirely by the shared helper, given this view model and the shared
    /// configuration; its bool result is returned unchanged.
    /// </summary>
    public async Task<bool> Save()
        => await BatchProcessingIngredientOverlayAnalysisHelper.SaveChanges(this, SharedState.Configuration);
}
