/*
 * Wizard page for batch editing coefficient values, shown two ways: one grid per coefficient set
 * with a band of editable value columns for each selected coefficient, and one grid per
 * coefficient that is filtered by a navigation grid. OnInitialized builds the view-option form and
 * the navigation grid. OnActivated loads rows from the shared configuration when it reports
 * pending changes, then rebuilds both value grids. An edit in either grid is copied to the
 * matching row of the other through two dictionaries keyed by row Id. Save hands the set rows with
 * changes to the helper.
 */
using Norrorel.Framework.ApiClient;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.CoefficientSet;

public class CoefficientSetProcessingViewModel
    : WizardPageViewModelBase, IWizardFinisher, ICanSave
{

    private readonly ISharedConfiguration _sharedState;

    /// <summary>
    /// The shared configuration is the only input this page reads its selection and rows from, and
    /// OnActivated clears its pending-changes flag.
    /// </summary>
    public CoefficientSetProcessingViewModel(
        ISharedConfiguration sharedState)
    {
        _sharedState = sharedState;

        // The navigation grid's setting key is built from the CoefficientSet and Coefficient type
        // names, so its layout is stored apart from other batch processing pages.
        NavigationGridUserSetting = UserSettingsService.Controls
            .GetOrCreateUserSetting(
                UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(
                    mainTypeName: BestmixDomainType.CoefficientSet.Name, 
                    subTypeName: BestmixDomainType.Coefficient.Name));
        
        // Order matters: CreateOptionViewContext takes the first entry as the starting view, so
        // the page opens per coefficient set, with the navigation grid hidden.
        OptionViewDomainTypes = [BestmixDomainType.CoefficientSet, BestmixDomainType.Coefficient];

        var decimalSetting = UserSettingsService.Data
            .GetValueForKey(UserSettingKey.UserSettingsGeneral_CoefficientValuesDecimals.Name);
        
        // A missing setting falls back to 2 decimals; a stored JSON value such as 3 is parsed and
        // used instead.
        var numberOfDecimals = decimalSetting == null ? 2 : decimalSetting.FromJson<int>();

        // The helper gets this view model, the business services and the decimal count, and it
        // both loads and saves the value rows.
        _batchProcessingCoefficientValuesHelper = new BatchProcessingCoefficientSetHelper(this,
            SharedBusinessServices, numberOfDecimals);
    }

    public override NorrorelTranslateToken DisplayToken
        => BestmixToken.Navigation_Processing;

    /// <summary>
    /// When set, the view shows the coefficient navigation grid; ViewOptionChanged sets it to true
    /// only for the Coefficient view option.
    /// </summary>
    private bool hasnavigationgrid;

    public bool HasNavigationGrid
    {
        get => hasnavigationgrid;
        set
        {
            if (hasnavigationgrid == value)
                return;
            
            hasnavigationgrid = value;
            OnPropertyChanged(nameof(HasNavigationGrid));
        }
    }

    private string viewoptionname;

    public string ViewOptionName
    {
        get => viewoptionname;
        set
        {
            if (string.Equals(viewoptionname, value, StringComparison.Ordinal))
                return;
            
            viewoptionname = value;
            OnPropertyChanged(nameof(ViewOptionName));
        }
    }

    private INorrorelFormContext optionviewcontext;

    public INorrorelFormContext OptionViewContext
    {
        get => optionviewcontext;
        set
        {
            if (Equals(optionviewcontext, value))
                return;
            
            optionviewcontext = value;
            OnPropertyChanged(nameof(OptionViewContext));
        }
    }

    private List<NorrorelDomainType> optionviewdomaintypes;

    public List<NorrorelDomainType> OptionViewDomainTypes
    {
        get => optionviewdomaintypes;
        set
        {
            if (Equals(optionviewdomaintypes, value))
                return;
            optionviewdomaintypes = value;
            OnPropertyChanged(nameof(OptionViewDomainTypes));
        }
    }
    
    private NorrorelGridContext<ListCoefficient>? coefficientnavigationgridcontext;

    public NorrorelGridContext<ListCoefficient>? CoefficientNavigationGridContext
    {
        get => coefficientnavigationgridcontext;
        set
        {
            if (Equals(coefficientnavigationgridcontext, value))
                return;
            coefficientnavigationgridcontext = value;
            OnPropertyChanged(nameof(CoefficientNavigationGridContext));
        }
    }
    
    private IControlUserSetting navigationgridusersetting;

    public IControlUserSetting? NavigationGridUserSetting
    {
        get => navigationgridusersetting;
        set
        {
            if (Equals(navigationgridusersetting, value))
                return;
            navigationgridusersetting = value;
            OnPropertyChanged(nameof(NavigationGridUserSetting));
        }
    }

    private NorrorelGridContext<CoefficientValuesPerCoefficientRow> viewpercoefficientgridcontext;

    public NorrorelGridContext<CoefficientValuesPerCoefficientRow> ViewPerCoefficientGridContext
    {
        get => viewpercoefficientgridcontext;
        set
        {
            if (Equals(viewpercoefficientgridcontext, value))
                return;
            viewpercoefficientgridcontext = value;
            OnPropertyChanged(nameof(ViewPerCoefficientGridContext));
        }
    }
    
    private NorrorelGridContext<CoefficientValuesPerCoefficientSetRow> viewpercoefficientsetgridcontext;

    public NorrorelGridContext<CoefficientValuesPerCoefficientSetRow> ViewPerCoefficientSetGridContext
    {
        get => viewpercoefficientsetgridcontext;
        set
        {
            if (Equals(viewpercoefficientsetgridcontext, value))
                return;
            viewpercoefficientsetgridcontext = value;
            OnPropertyChanged(nameof(ViewPerCoefficientSetGridContext));
        }
    }
    
    private NorrorelFilter<CoefficientValuesPerCoefficientRow> viewpercoefficientfilter;

    public NorrorelFilter<CoefficientValuesPerCoefficientRow>? ViewPerCoefficientFilter
    {
        get => viewpercoefficientfilter;
        set
        {
            if (Equals(viewpercoefficientfilter, value))
                return;
            viewpercoefficientfilter = value;
            OnPropertyChanged(nameof(ViewPerCoefficientFilter));
        }
    }

    /// <summary>
    /// Rows start as empty lists, so the grids' item lambdas return nothing before the first load.
    /// </summary>
    private List<CoefficientValuesPerCoefficientSetRow> viewpercoefficientsetrows = [];
    
    public List<CoefficientValuesPerCoefficientSetRow>ViewPerCoefficientSetRows
    {
        get => viewpercoefficientsetrows;
        set
        {
            if (Equals(viewpercoefficientsetrows, value))
                return;
            viewpercoefficientsetrows = value;
            OnPropertyChanged(nameof(ViewPerCoefficientSetRows));
        }
    }
    
    private List<CoefficientValuesPerCoefficientRow> viewpercoefficientrows = [];
    
    public List<CoefficientValuesPerCoefficientRow> ViewPerCoefficientRows
    {
        get => viewpercoefficientrows;
        set
        {
            if (Equals(viewpercoefficientrows, value))
                return;
            viewpercoefficientrows = value;
            OnPropertyChanged(nameof(ViewPerCoefficientRows));
        }
    }
    
    private List<ListCoefficient> selectedcoefficients = [];

    public List<ListCoefficient> SelectedCoefficients
    {
        get => selectedcoefficients;
        set
        {
            if (Equals(selectedcoefficients, value))
                return;
            selectedcoefficients = value;
            OnPropertyChanged(nameof(SelectedCoefficients));
        }
    }

    /// <summary>
    /// Both contexts are built once here, before any OnActivated call, so
    /// PreSelectFirstCoefficientInNavigation can rely on the navigation context existing.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        
        CreateOptionViewContext();
        CreateCoefficientNavigationGridContext();
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();

        // Rows are reloaded only when the shared configuration is flagged as changed, so coming
        // back to this page without changes keeps unsaved edits.
        if (_sharedState.HasPendingChanges)
        {
            // The selected coefficients are read from the configuration entities stored at Index2.
            SelectedCoefficients = _sharedState.Configuration.GetEntities<ListCoefficient>(ConfigurationObjectIndex.Index2);
            // Rows must be loaded before the grids are rebuilt, and the set grid is rebuilt
            // because it has one band per selected coefficient, which may have changed.
            await GetBatchProcessingRows();

            // The flag is cleared after the load, so a later activation skips the reload until the
            // configuration is changed again.
            _sharedState.HasPendingChanges = false;
            
            CreateCoefficientSetViewGridContext();
            CreateCoefficientViewGridContext();
        }
    }

    private readonly BatchProcessingCoefficientSetHelper _batchProcessingCoefficientValuesHelper;

    /// <summary>
    /// These stay unset until GetBatchProcessingRows runs, so the edit handlers reach them through
    /// a null-conditional check.
    /// </summary>
    private Dictionary<string, CoefficientValuesPerCoefficientRow> _coefficientRowLookup = null!;

    private Dictionary<string, CoefficientValuesPerCoefficientSetRow> _coefficientSetRowLookup = null!;

    /// <summary>
    /// The helper returns both row lists from one call. The two lookups are rebuilt from them right
    /// away, so they always index the current lists. ToDictionary throws if two rows share an Id.
    /// </summary>
    private async Task GetBatchProcessingRows()
    {
        (ViewPerCoefficientSetRows, ViewPerCoefficientRows) = await _batchProcessingCoefficientValuesHelper
            .GetCoefficientValuesRows(_sharedState.Configuration);

        _coefficientRowLookup = ViewPerCoefficientRows.ToDictionary(r => r.Id);
        _coefficientSetRowLookup = ViewPerCoefficientSetRows.ToDictionary(r => r.Id);
    }
    
    private void PreSelectFirstCoefficientInNavigation()
    {
        // With no selected coefficients this is null, which leaves no selection and sets a filter
        // built without a column or value.
        var chosenCoefficient = SelectedCoefficients.FirstOrDefault();

        // CurrentItem and SelectedItem are set together, so the highlighted row and the selection
        // agree.
        CoefficientNavigationGridContext!.CurrentItem = CoefficientNavigationGridContext!.SelectedItem = chosenCoefficient;

        // With a coefficient chosen, the per-coefficient grid is limited to rows whose
        // CoefficientId equals that coefficient's Id.
        ViewPerCoefficientFilter = chosenCoefficient == null
            ? new NorrorelFilter<CoefficientValuesPerCoefficientRow>()
            : new NorrorelFilter<CoefficientValuesPerCoefficientRow>(x => x.CoefficientId, chosenCoefficient.Id);
    }
    
    private void CreateOptionViewContext()
    {
        // First throws if OptionViewDomainTypes is empty; the constructor fills it with two types.
        ViewOptionName = OptionViewDomainTypes.First().Name;

        var context = new NorrorelFormContext<CoefficientSetProcessingViewModel>();
        // The lookup edits ViewOptionName on this view model, since the form's entity is set to
        // this, and it calls ViewOptionChanged whenever the user picks another view.
        context
            .AddFieldEnumLookup(
                label: BestmixToken.UILabel_ViewPer,
                enumNameProperty: x => x.ViewOptionName,
                enumList: OptionViewDomainTypes,
                selectedItemChanged: ViewOptionChanged,
                displayWidth: DisplayWidth.W150);

        context.Entity = this;
        context.LabelWidth = 100;

        OptionViewContext = context;
    }

    /// <summary>
    /// Each switch to the Coefficient view runs the pre-selection again, so the navigation grid and
    /// filter go back to the first coefficient. Switching to the set view only hides the navigation
    /// grid.
    /// </summary>
    private Task ViewOptionChanged(string viewOptionName)
    {
        ViewOptionName = viewOptionName;

        HasNavigationGrid = viewOptionName == BestmixDomainType.Coefficient.Name;

        if (HasNavigationGrid)
            PreSelectFirstCoefficientInNavigation();
        
        return Task.CompletedTask;
    }

    private void CreateCoefficientSetViewGridContext()
    {
        // GridBands is set to an empty list because bands are added below, one fixed band plus one
        // per coefficient.
        var dataGridContext = new NorrorelGridContext<CoefficientValuesPerCoefficientSetRow>
        {
            GridBands = []
        };
        
        dataGridContext.AddFieldLabel(
            headerToken: NorrorelTranslateToken.Field_Code,
            fieldBindingPath: x => x.CoefficientSetCode);

        dataGridContext.AddFieldLabel(
            headerToken: NorrorelTranslateToken.Field_Description,
            fieldBindingPath: x => x.CoefficientSetDescription);
        
        // Extended description is a column the user can show; it starts hidden.
        dataGridContext.AddFieldLabel(
            headerToken: NorrorelTranslateToken.Field_ExtendedDescription,
            fieldBindingPath: x => x.CoefficientSetExtendedDescription)
            .WithIsVisible(false);
        
        dataGridContext.AddFieldLabel(
            headerToken: NorrorelTranslateToken.Field_Folder,
            fieldBindingPath: x => x.CoefficientSetFolderDisplayValue);
        
        // The descriptive columns are put in a fixed band with an empty header that cannot be
        // moved, so they stay beside the per-coefficient bands.
        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken)
            .WithAllowMoving(false)
            .WithIsFixed(true);

        dataGridContext.GridFields.ForEach(x => x.Band = emptyBand);
        
        dataGridContext.GridBands.Add(emptyBand);
        
        // Each selected coefficient adds one band with a single editable Value column.
        foreach (var coefficient in SelectedCoefficients)
        {
            // Each column's lambdas capture the Id of their own coefficient, which they use to
            // index the row's ValuesByCoefficient.
            var coefficientId = coefficient.Id;
            
            // The band header joins code, description and unit, for example "C01 - Moisture - %".
            var bandTranslateToken =
                $"{coefficient.Code} - {coefficient.DescriptionOrNoDescription} - {coefficient.UnitDescriptionOrNoDescription}";
            
            // The band header is built from plain text rather than a translation key, and the band
            // is marked dynamic.
            var coefficientBand = new NorrorelGridBand(NorrorelTranslateToken.FromText(bandTranslateToken))
                .WithAllowMoving(false)
                .WithIsDynamic(true);

            dataGridContext.GridBands.Add(coefficientBand);
            
            dataGridContext.AddFieldNumeric(
                    headerToken: NorrorelTranslateToken.Field_Value,
                    fieldBindingPath: x => x.ValuesByCoefficient[coefficientId].VisualValue,
                    isEditable: true, numberOfDecimalsBindingPath: x => x.ValuesByCoefficient[coefficientId].NumberOfDecimals,
                    onGridCellUserEdited: x => CoefficientSetProcessingValueEdited(x, coefficientId))
                .WithBand(coefficientBand);
        }
        
        // Items are given as a lambda, so the grid reads the current list even after
        // GetBatchProcessingRows replaces it.
        dataGridContext.DynamicItems = () => ViewPerCoefficientSetRows;
        
        dataGridContext.UserSettings = UserSettingsService.Controls
            .GetOrCreateUserSetting(UserSettingKey.BatchProcessingCoefficentValuesPerCoefficentSetGrid);
        
        ViewPerCoefficientSetGridContext = dataGridContext;
    }

    /// <summary>
    /// Copies an edit in the set grid to the matching row of the per-coefficient grid, so both
    /// views show the same value. The lookup key is built from coefficient Id and set Id, and it
    /// must match the Id that CoefficientValuesPerCoefficientRow rows are keyed by. If no such row
    /// is found, nothing is copied.
    /// </summary>
    private Task CoefficientSetProcessingValueEdited(RowCellValue rowCell, int coefficientId)
    {
        var coefficientSetRow = (CoefficientValuesPerCoefficientSetRow)rowCell.CurrentRow;
        // The cell value is cast to a nullable double, so a cleared cell carries null into the
        // other row.
        var editedValue = (double?)rowCell.CellValue;

        var key = CoefficientValuesPerCoefficientRow.CreateKey(coefficientId, coefficientSetRow.CoefficientSetId);

        if (_coefficientRowLookup?.TryGetValue(key, out var coefficientRow) == true)
        {
            coefficientRow.VisualValue = editedValue;
            coefficientRow.NotifyOfPropertyChange(nameof(CoefficientSetProcessingValueEdited));
        }
        
        return Task.CompletedTask;
    }

    private void CreateCoefficientNavigationGridContext()
    {
        // The navigation grid's items come from a lambda, so it lists the SelectedCoefficients
        // reloaded in OnActivated.
        CoefficientNavigationGridContext =
            CommonGridContexts.CreateEntityWithUnitNavigationGridContext(() => SelectedCoefficients);
        
        // Picking a coefficient replaces the filter, and the per-coefficient grid reads it through
        // DynamicFixedFilter; clearing the selection sets a filter built without arguments.
        CoefficientNavigationGridContext!.SelectedItemChanged = chosenCoefficient =>
        {
            ViewPerCoefficientFilter =
                chosenCoefficient == null
                    ? new NorrorelFilter<CoefficientValuesPerCoefficientRow>()
                    : new NorrorelFilter<CoefficientValuesPerCoefficientRow>(x => x.CoefficientId, chosenCoefficient.Id);

            return Task.CompletedTask;
        };
    }
    
    /// <summary>
    /// Same descriptive columns as the set grid, but with one Value column, because each row holds
    /// one coefficient's value for one set.
    /// </summary>
    private void CreateCoefficientViewGridContext()
    {
        var dataGridContext = new NorrorelGridContext<CoefficientValuesPerCoefficientRow>();
        
        dataGridContext.AddFieldLabel(
            headerToken: NorrorelTranslateToken.Field_Code,
            fieldBindingPath: x => x.CoefficientSetCode);

        dataGridContext.AddFieldLabel(
            headerToken: NorrorelTranslateToken.Field_Description,
            fieldBindingPath: x => x.CoefficientSetDescription);

        dataGridContext.AddFieldLabel(
                headerToken: NorrorelTranslateToken.Field_ExtendedDescription,
                fieldBindingPath: x => x.CoefficientSetExtendedDescription)
            .WithIsVisible(false);
        
        dataGridContext.AddFieldLabel(
            headerToken: NorrorelTranslateToken.Field_Folder,
            fieldBindingPath: x => x.CoefficientSetFolderDisplayValue);
        
        dataGridContext.AddFieldNumeric(
            headerToken: NorrorelTranslateToken.Field_Value,
            fieldBindingPath: x => x.VisualValue,
            isEditable: true, numberOfDecimalsBindingPath: x => x.NumberOfDecimals,
            onGridCellUserEdited: CoefficientProcessingValueEdited);
        
        dataGridContext.DynamicItems = () => ViewPerCoefficientRows;
        // The filter is read through a lambda, so replacing ViewPerCoefficientFilter changes which
        // rows this grid shows.
        dataGridContext.DynamicFixedFilter = () => ViewPerCoefficientFilter;
        
        dataGridContext.UserSettings = UserSettingsService.Controls
            .GetOrCreateUserSetting(UserSettingKey.BatchProcessingCoefficentValuesPerCoefficentGrid);
        
        ViewPerCoefficientGridContext = dataGridContext;
    }

    /// <summary>
    /// Copies an edit in the per-coefficient grid into the set row's ValuesByCoefficient entry. The
    /// set row is found by the set Id as a string, then the entry by coefficient Id. Writing into
    /// the set rows keeps these edits among the rows that Save looks at. If either lookup fails,
    /// the edit stays only in this row.
    /// </summary>
    private Task CoefficientProcessingValueEdited(RowCellValue rowCell)
    {
        var chosenProcessingRow = (CoefficientValuesPerCoefficientRow)rowCell.CurrentRow;
        var editedValue = (double?)rowCell.CellValue;

        if (_coefficientSetRowLookup?.TryGetValue(chosenProcessingRow.CoefficientSetId.ToString(), out var coefficientSetRow) == true &&
            coefficientSetRow.ValuesByCoefficient.TryGetValue(chosenProcessingRow.CoefficientId, out var displayValue))
        {
            displayValue.VisualValue = editedValue;
            chosenProcessingRow.NotifyOfPropertyChange(nameof(CoefficientProcessingValueEdited));
        }
        
        return Task.CompletedTask;
    }

    /// <summary>
    /// Finishing does no work and always succeeds; values are written only by Save.
    /// </summary>
    public Task<bool> OnFinish() => Task.FromResult(true);
    
    public NorrorelTranslateToken GoToFinishButtonText  
        => BestmixToken.UILabel_Processing;

    public NorrorelTranslateToken FinishButtonText
        => NorrorelTranslateToken.Button_Save;

    /// <summary>
    /// FinishFast and CanSave are fixed values, so saving is always available on this page.
    /// </summary>
    public bool FinishFast => false;

    public bool CanSave => true;

    /// <summary>
    /// The wait cursor and busy indicator are released when the using blocks end, even if saving
    /// throws. The method returns true whenever SaveCoefficientValues completes without throwing.
    /// </summary>
    public async Task<bool> Save()
    {
        using (WaitCursor.CreateWaitCursor(false))
        using (new BusyIndicator(this))
        {
            // Only set rows with HasChanges are passed on; edits from both grids end up in the set
            // rows' values, because CoefficientProcessingValueEdited copies them there.
            var changedCoefficientValuesSetRows = ViewPerCoefficientSetRows.Where(r => r.HasChanges).ToList();
            
            await _batchProcessingCoefficientValuesHelper.SaveCoefficientValues(changedCoefficientValuesSetRows);
        }

        return true;
    }
}
