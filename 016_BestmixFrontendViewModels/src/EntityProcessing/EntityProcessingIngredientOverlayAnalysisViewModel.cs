/*
 * Holds the state behind a grid where one ingredient's per-nutrient overlay analysis values are
 * viewed and edited across several selected sites or customers, with TList choosing which kind of
 * list object is selected. Entities holds the batch-processing base rows returned by server
 * functions. CalculateDataRows folds them into OverlayAnalysisRows, one row per nutrient, which
 * the grid built in CreateDataGridContext reads through lambdas. Cell edits go through
 * ValueEdited, and a bulk reset goes through ResetOverlays; each calls a server function, replaces
 * Entities with its result and recalculates the rows. OnInitialized must run its steps in order:
 * update the working copy, load the ingredient template, restore filters from user settings, build
 * the filter buttons and then apply the nutrient selection table. Filter choices are stored under
 * user-setting keys specific to the ingredient template and are combined into the grid's
 * FixedFilter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings.Controls;
using Norrorel.Framework.UserSettings.Data;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;

namespace Bestmix.Frontend.ViewModels.EntityProcessing;

/// <summary>
/// TList is expected to be ListSite or ListCustomer; IsCustomerOverlay matches only ListCustomer,
/// and GetAllowedSelectionEntities treats every TList other than ListSite as customers.
/// </summary>
public class EntityProcessingIngredientOverlayAnalysisViewModel<TList>
    : MultipleEntitiesBaseViewModel<TList, ListNutrient,
        BatchProcessingIngredientAnalysisBaseRow, BatchProcessingIngredientAnalysisPerNutrientRow>,
        IHasNutrientSelectionTable
    where TList : ListObject
{
    /// <summary>
    /// Chosen once in the constructor and called by ValueEdited for every batch of edited cells.
    /// </summary>
    private readonly NorrorelApiFunction _setIngredientOverlayAnalysisValueBatchProcessing;

    #region CustomerOverlay
    /// <summary>
    /// Compares the exact generic argument, so any TList other than ListCustomer is handled as a
    /// site overlay for the image and the grid settings key.
    /// </summary>
    protected bool IsCustomerOverlay => typeof(TList) == typeof(ListCustomer);
    #endregion CustomerOverlay
    /// <summary>
    /// May be null, since TemplateTypedId reads it with a null-conditional; OnInitialized then
    /// dereferences TemplateTypedId, so initialization needs a real ingredient.
    /// </summary>
    private readonly Ingredient _ingredient;
    /// <summary>
    /// Loaded in OnInitialized before GetFiltersFromUserSettings and BuildAnalysisButtons, which
    /// both pass it to NutrientSelectionTableHelper; it is null until then.
    /// </summary>
    private IngredientTemplate _ingredientTemplate;
    private readonly ApplicationSettings _applicationSettings;

    public override NorrorelImage Image => IsCustomerOverlay ? BestmixImage.CustomerAnalysis : BestmixImage.SiteAnalysis;

    /// <summary>
    /// CalculateDataRows changes this list in place, which raises no change notification; the grid
    /// reads it through its DynamicItems lambda, so it always gets the current instance.
    /// </summary>
    public List<BatchProcessingIngredientAnalysisPerNutrientRow> OverlayAnalysisRows
    {
        get => _overlayAnalysisRows;
        set
        {
            if (Equals(_overlayAnalysisRows, value))
            {
                return;
            }

            _overlayAnalysisRows = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Orders the grid rows by NutrientId following the id list built in
    /// ApplyNutrientSelectionTable; it is replaced, not mutated, each time a selection table is
    /// chosen.
    /// </summary>
    public NorrorelSequencer<BatchProcessingIngredientAnalysisPerNutrientRow, int> AnalysisContextSequencer
    {
        get => _analysisContextSequencer;
        set
        {
            if (Equals(_analysisContextSequencer, value))
            {
                return;
            }

            _analysisContextSequencer = value;
            OnPropertyChanged();
        }
    }
    private NorrorelSequencer<BatchProcessingIngredientAnalysisPerNutrientRow, int> _analysisContextSequencer;

    /// <summary>
    /// Overridden with the overlay-specific function assigned in the constructor.
    /// </summary>
    protected override NorrorelApiFunction CalculateBatchProcessingRows { get; }

    protected override NorrorelApiFunction ExecuteBatchProcessing { get; }
    private List<BatchProcessingIngredientAnalysisPerNutrientRow> _overlayAnalysisRows = [];

    public string NutrientViewName
    {
        get => _nutrientViewName;
        set
        {
            if (string.Equals(_nutrientViewName, value, StringComparison.Ordinal))
            {
                return;
            }

            _nutrientViewName = value;
            OnPropertyChanged();
        }
    }
    /// <summary>
    /// Starts as the All view and is only replaced when a stored user setting exists or the view
    /// filter is edited.
    /// </summary>
    private string _nutrientViewName = BestmixEntityViewFilter.All.Name;

    public List<BestmixIngredientNutrientValueType> SelectedNutrientTypeValues
    {
        get => _selectedNutrientTypeValues;
        set
        {
            if (Equals(_selectedNutrientTypeValues, value))
            {
                return;
            }

            _selectedNutrientTypeValues = value;
            OnPropertyChanged();
        }
    }
    /// <summary>
    /// Filled by Add and emptied by Clear rather than reassigned, so those changes raise no
    /// notification; the VisibleColumn flags are recomputed by hand after each change.
    /// </summary>
    private List<BestmixIngredientNutrientValueType> _selectedNutrientTypeValues = [];

    public NorrorelEnum NutrientViewToken
    {
        get => _nutrientViewToken;
        private set
        {
            if (Equals(_nutrientViewToken, value))
            {
                return;
            }

            _nutrientViewToken = value;
            OnPropertyChanged();
        }
    }
    /// <summary>
    /// Used as a key into the dropdown context's SelectedFilterValues; it is set in
    /// CreateAnalysisFilterContext, so the edit handlers only work after that has run.
    /// </summary>
    private NorrorelEnum _nutrientViewToken;
    public NorrorelEnum NutrientTypeToken
    {
        get => _nutrientTypeToken;
        private set
        {
            if (Equals(_nutrientTypeToken, value))
            {
                return;
            }

            _nutrientTypeToken = value;
            OnPropertyChanged();
        }
    }
    private NorrorelEnum _nutrientTypeToken;
    public bool VisibleColumnOnProduct
    {
        get => _visibleColumnOnProduct;
        set
        {
            if (_visibleColumnOnProduct == value)
            {
                return;
            }

            _visibleColumnOnProduct = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The grid's overlay columns read this flag through a lambda, so a change takes effect without
    /// rebuilding the grid context.
    /// </summary>
    private bool _visibleColumnOnProduct = true;

    public bool VisibleColumnOnDm
    {
        get => _visibleColumnOnDm;
        set
        {
            if (_visibleColumnOnDm == value)
            {
                return;
            }

            _visibleColumnOnDm = value;
            OnPropertyChanged();
        }
    }

    private bool _visibleColumnOnDm = true;

    public INorrorelFormContext NutrientSelectionTableFormContext
    {
        get => _nutrientSelectionTableFormContext;
        set
        {
            if (Equals(_nutrientSelectionTableFormContext, value))
            {
                return;
            }

            _nutrientSelectionTableFormContext = value;
            OnPropertyChanged();
        }
    }
    /// <summary>
    /// Created in BuildAnalysisButtons from the selection tables that the ingredient template
    /// allows.
    /// </summary>
    private INorrorelFormContext _nutrientSelectionTableFormContext;
    public ListNutrientSelectionTable NutrientSelectionTable
    {
        get => _nutrientSelectionTable;
        set
        {
            if (Equals(_nutrientSelectionTable, value))
            {
                return;
            }

            _nutrientSelectionTable = value;
            OnPropertyChanged();
        }
    }
    /// <summary>
    /// Null or blocked by security means ApplyNutrientSelectionTable falls back to every sequenced
    /// nutrient.
    /// </summary>
    private ListNutrientSelectionTable _nutrientSelectionTable;
    public bool MandatoryNST
    {
        get => _mandatoryNst;
        set
        {
            if (_mandatoryNst == value)
            {
                return;
            }

            _mandatoryNst = value;
            OnPropertyChanged();
        }
    }
    /// <summary>
    /// Copied from the loaded ingredient template in OnInitialized.
    /// </summary>
    private bool _mandatoryNst;
    public NorrorelMenuItemCollection AnalysisButtons
    {
        get => _analysisButtons;
        set
        {
            if (Equals(_analysisButtons, value))
            {
                return;
            }

            _analysisButtons = value;
            OnPropertyChanged();
        }
    }
    private NorrorelMenuItemCollection _analysisButtons;

    /// <summary>
    /// Null when no ingredient was passed in; GetOrCreateUserTemplateKey and OnInitialized both use
    /// it without a null check.
    /// </summary>
    protected NorrorelTypedId TemplateTypedId => _ingredient?.GetTemplateTypedId();

    private NorrorelFilter<BatchProcessingIngredientAnalysisPerNutrientRow> NutrientViewFilter
    {
        get => _nutrientViewFilter;
        set
        {
            if (Equals(_nutrientViewFilter, value))
            {
                return;
            }

            _nutrientViewFilter = value;
            OnPropertyChanged();
        }
    }
    /// <summary>
    /// Null until ApplyFilterNutrientView first runs; it is always combined with FolderFilter
    /// through an And filter.
    /// </summary>
    private NorrorelFilter<BatchProcessingIngredientAnalysisPerNutrientRow> _nutrientViewFilter;

    private NorrorelFilter<BatchProcessingIngredientAnalysisPerNutrientRow> FolderFilter
    {
        get => _folderFilter;
        set
        {
            if (Equals(_folderFilter, value))
            {
                return;
            }

            _folderFilter = value;
            OnPropertyChanged();
        }
    }
    /// <summary>
    /// Set only in SubEntityFolderChanged, so it can still be null when the grid's first
    /// FixedFilter is built.
    /// </summary>
    private NorrorelFilter<BatchProcessingIngredientAnalysisPerNutrientRow> _folderFilter;

    public override NorrorelUserSettingKey LayoutGridUserSettingsKey => UserSettingKey.IngredientOverlay_Analysis_LayoutGrid;

    /// <summary>
    /// Any DomainType3Name other than the site name, not only the customer name, checks the
    /// customer reset permission.
    /// </summary>
    private bool HasFunctionResetOverlays => Permissions.HasFunctionPermission(Entity.DomainType3Name == BestmixDomainType.Site.Name
        ? BestmixFunctionPermission.IngredientFunction_SiteAnalysis_PerSite_ResetOverlays : BestmixFunctionPermission.IngredientFunction_CustomerAnalysis_PerCustomer_ResetOverlays);

    /// <summary>
    /// Only stores dependencies and the chosen API functions; no server call is made until
    /// initialization.
    /// </summary>
    public EntityProcessingIngredientOverlayAnalysisViewModel(Configuration entity, Ingredient ingredient, bool discardConfiguration = false, AuditTrailReasonForChange reasonForChange = null) : base(entity, discardConfiguration)
    {
        CalculateBatchProcessingRows = ApiFunction.CalculateBatchProcessingIngredientOverlayAnalysisRows;
        ExecuteBatchProcessing = ApiFunction.ExecuteBatchProcessingIngredientOverlayAnalysisWithoutRunningEquation;
        _setIngredientOverlayAnalysisValueBatchProcessing = ApiFunction.SetIngredientOverlayAnalysisValuesBatchProcessing;
        _ingredient = ingredient;
        _applicationSettings = new ApplicationSettings(ClientContext);
        ReasonForChange = reasonForChange;
    }
    /// <summary>
    /// Waits for any pending cell edit before saving so the save works on the server's updated
    /// state, then collects an audit reason if required.
    /// </summary>
    public override async Task<bool> Save()
    {
        // SetValueTask is the last edit request started by ValueEdited; awaiting it again once it
        // has finished returns at once.
        if (SetValueTask != null)
        {
            await SetValueTask;
        }

        // A reason is asked for only when both audit settings are on and something changed;
        // otherwise ReasonForChangeString is cleared so an earlier reason is not sent again.
        if (_applicationSettings.IngredientAuditTrailAskReasonForChange && _applicationSettings.IngredientAuditTrailAnalysisValues && HasChanges)
        {
            // Reuses the reason passed to the constructor if there was one, so the dialog opens
            // with it filled in.
            ReasonForChange ??= new AuditTrailReasonForChange();
            ReasonForChangeViewModel reasonForChangeViewModel = new(ReasonForChange);
            if (!await DialogProvider.ShowDialog(reasonForChangeViewModel, this))
            {
                // A cancelled dialog stops the save without calling the base save.
                return false;
            }
            ReasonForChangeString = ReasonForChange.ReasonForChange;
        }
        else
        {
            ReasonForChangeString = null;
        }

        return await base.Save();
    }

    /// <summary>
    /// Both branches keep list objects the user can read and whose Id is not -1, then filter them
    /// again through the security property of the matching overlay domain type (SiteId or
    /// CustomerId).
    /// </summary>
    protected override async Task<List<TList>> GetAllowedSelectionEntities()
    {
        if (typeof(TList) == typeof(ListSite))
        {
            List<TList> visibleSites = (await ApiClient.GetListObjects<TList>()).Where(s => s.Permission.HasFlag(EntityPermission.Read) && s.Id != -1).ToList();
            visibleSites = Permissions.FilterForGivenDomainTypeSecurityProperty(visibleSites, BestmixDomainType.IngredientSiteOverlay, nameof(IngredientSiteOverlay.SiteId), EntityPermission.Read).ToList();
            return visibleSites;
        }
        List<TList> visibleCustomers = (await ApiClient.GetListObjects<TList>()).Where(s => s.Permission.HasFlag(EntityPermission.Read) && s.Id != -1).ToList();
        visibleCustomers = Permissions.FilterForGivenDomainTypeSecurityProperty(visibleCustomers, BestmixDomainType.IngredientCustomerOverlay, nameof(IngredientCustomerOverlay.CustomerId), EntityPermission.Read).ToList();
        return visibleCustomers;


    }

    /// <summary>
    /// If DomainType3Name is neither the site nor the customer name, SelectionUserSettingsKey is
    /// left as it was.
    /// </summary>
    protected override void OnBeforeBaseInitialized()
    {
        // The header combines the overlay domain type with the ingredient code and description; a
        // null ingredient gives just the separator.
        HeaderToken = BestmixToken.UiLabel_IngredientOverlayTitle.WithParams(OverlayDomainType.TranslateToken, _ingredient?.Code + " - " + _ingredient?.DescriptionOrNoDescription);
        if (Entity.DomainType3Name == BestmixDomainType.Site.Name)
        {
            SelectionUserSettingsKey = UserSettingKey.UserSettingsIngredient_OverlaySiteSelection.Name;
        }
        else if (Entity.DomainType3Name == BestmixDomainType.Customer.Name)
        {
            SelectionUserSettingsKey = UserSettingKey.UserSettingsIngredient_OverlayCustomerSelection.Name;
        }
        DataTabToken = BestmixToken.Navigation_Analysis;
        DataTabImage = BestmixImage.Nutrient;
    }
    public override async Task InitializeData()
    {
        await base.InitializeData();
        // Recomputed from whatever value types are selected at this point; OnInitialized and
        // OnNutrientTypeFilterEdited recompute them the same way.
        VisibleColumnOnProduct = SelectedNutrientTypeValues.Exists(x => x.Name == BestmixIngredientNutrientValueType.OnProduct.Name);
        VisibleColumnOnDm = SelectedNutrientTypeValues.Exists(x => x.Name == BestmixIngredientNutrientValueType.OnDM.Name);
    }
    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // A missing or null setting gives false, because the nullable result falls back to
        // default.
        Entity.Settings.ExecuteIngredientEquation = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_EquationsAlwaysExecute.Name).FromJson<bool?>() ?? default;

        // The working copy is updated on the server before the template is read and before any
        // batch function runs.
        await ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, Entity);
        IDomainObject template = await ApiClient.Get(TemplateTypedId.DomainType.DomainObjectType, TemplateTypedId.Id);
        // A direct cast, so a domain object of any other type throws InvalidCastException here.
        _ingredientTemplate = (IngredientTemplate)template;
        MandatoryNST = _ingredientTemplate.MandatoryNST;
        // Needs _ingredientTemplate loaded above, and must run before BuildAnalysisButtons because
        // the dropdown is seeded from NutrientViewName and SelectedNutrientTypeValues.
        await GetFiltersFromUserSettings();
        // These flags follow the selected value types, as in InitializeData and
        // OnNutrientTypeFilterEdited.
        VisibleColumnOnProduct = SelectedNutrientTypeValues.Exists(x => x.Name == BestmixIngredientNutrientValueType.OnProduct.Name);
        VisibleColumnOnDm = SelectedNutrientTypeValues.Exists(x => x.Name == BestmixIngredientNutrientValueType.OnDM.Name);
        await BuildAnalysisButtons();
        // Runs last so it sees a selection table that GetFiltersFromUserSettings may have
        // restored.
        await ApplyNutrientSelectionTable();
    }

    /// <summary>
    /// True only on the data tab, with at least one id in the first selection collection and at
    /// least one selected entity.
    /// </summary>
    public bool CanExecuteFunction => IsTabIndexDataSelected && Entity.Selections.ObjectCollection1.EntityIds.Any() && SelectedEntities.Any();
    protected override NorrorelMenuItemGroupCollection CreateGroupedButtons()
    {
        NorrorelMenuItemGroupCollection buttons = base.CreateGroupedButtons();
        if (HasFunctionResetOverlays)
        {
            // The reset button is added to group 10 with order 60 only when the user has the reset
            // permission for this overlay type.
            buttons.AddToSpecificGroup(10, new NorrorelMenuButton(BestmixToken.UILabel_ResetOverlays, BestmixImage.ResetOverlay, CommandBuilder.CreateAsync(ResetOverlays, () => CanExecuteFunction), () => true, 60));
        }
        return buttons;
    }
    /// <summary>
    /// Only a Yes answer resets; the result is compared with true, so a null dialog result also
    /// does nothing. NorrorelException is passed to the handler, and any other exception
    /// propagates.
    /// </summary>
    private async Task ResetOverlays()
    {
        try
        {
            if (DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ResetOverlaysOfAllNutrients, BestmixToken.UILabel_ResetOverlays, MsgBoxButton.YesNo, MsgBoxImage.Question) == true)
            {
                // Both indicators are disposed when the if block ends, so they stay active through
                // CalculateDataRows.
                using var busyIndicator = WaitCursor.CreateWaitCursor();
                using BusyIndicator viewBusyIndicator = new BusyIndicator(this);
                // The server returns all base rows after the reset, and they replace Entities as a
                // whole.
                Entities = (await ExecuteFunction(ApiFunction.ResetIngredientOverlayValuesBatchProcessing, Entity)).Result.Json.FromJson<List<BatchProcessingIngredientAnalysisBaseRow>>();
                CalculateDataRows();
            }
        }
        catch (NorrorelException exception)
        {
            ExceptionHandler.Handle(exception);
        }
    }

    /// <summary>
    /// With clearRowData the existing nutrient rows are dropped first; otherwise the helper gets
    /// the list with its current rows, so rows for nutrients already shown are kept.
    /// </summary>
    protected override void CalculateDataRows(bool clearRowData = false)
    {
        if (clearRowData)
        {
            OverlayAnalysisRows.Clear();
        }
        BatchProcessingViewModelHelper.CalculateNutrientRows(Entity.Selections.ObjectCollection1.EntityIds.ToList(), SubEntities, Entities, OverlayAnalysisRows);
    }
    protected override NorrorelGridContext<BatchProcessingIngredientAnalysisPerNutrientRow> CreateDataGridContext()
    {
        NorrorelGridContext<BatchProcessingIngredientAnalysisPerNutrientRow> returnValue = new();
        // The descriptive columns below are placed in one fixed band that cannot be moved.
        returnValue.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);
        returnValue.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.DescriptionText);
        returnValue.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Nutrient.ExtendedDescriptionText).WithIsVisible(false);
        returnValue.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Nutrient.Folder.DisplayValue);
        returnValue.AddFieldLabel(BestmixToken.Field_Unit, x => x.NutrientDisplayFormatter.WeightBaseUnit.DescriptionOrNoDescription);
        if (NorrorelApplication.CurrentApplication.IsInternalScope)
        {
            // The debug column, showing the number of decimals, is added only in internal scope.
            returnValue.AddFieldNumericInt(NorrorelTranslateToken.Field_Debug, x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals);
        }
            
        returnValue.GridBands = new NorrorelObservableCollection<NorrorelGridBand>();
        NorrorelGridBand emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty).WithAllowMoving(false).WithIsFixed(true);
        // Only the fields added so far go into the empty band, because the overlay fields are
        // added afterwards by the helper.
        returnValue.GridFields.ForEach(x => x.Band = emptyBand);
        returnValue.GridBands.Add(emptyBand);
        // The overlay columns are laid out from the first row, which is null when no rows exist
        // yet; the two lambdas let column visibility follow the current flags.
        BatchProcessingViewModelHelper.AddOverlayFieldsForNutrientGridContext(returnValue, OverlayAnalysisRows.FirstOrDefault(), ValueEdited, () => VisibleColumnOnProduct, () => VisibleColumnOnDm);
        returnValue.ShowAutoFilterRow = true;
        returnValue.DynamicItems = () => OverlayAnalysisRows;
        returnValue.DynamicSequencer = () => AnalysisContextSequencer;

        // Site and customer grids keep separate layout settings.
        NorrorelUserSettingKey userSettingKey = IsCustomerOverlay ? UserSettingKey.IngredientOverlay_EntityProcessing_AnalysisGrid_Customer : UserSettingKey.IngredientOverlay_EntityProcessing_AnalysisGrid_Site;
        returnValue.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(userSettingKey);
        // Sets the initial FixedFilter; FolderFilter may still be null at this point.
        ApplyFilterNutrientView(returnValue);
        return returnValue;
    }

    /// <summary>
    /// All edited cells must share one ingredient and one overlay column: the ingredient and
    /// overlay entity come from the first row and DisplayValues[counter]. For example, editing
    /// nutrients 5 and 7 in column 1 sends one argument with two values, using overlay entity
    /// DisplayValues[1] of nutrient 5's row. An empty list throws at First.
    /// </summary>
    private async Task ValueEdited(List<RowCellValue> listRowCell, string analysisBaseName, int counter)
    {
        List<BatchProcessingIngredientAnalysisPerNutrientRow> nutrientRows = listRowCell.Select(x => (BatchProcessingIngredientAnalysisPerNutrientRow)x.CurrentRow).ToList();
        List<SetIngredientAnalysisValuesBatchProcessingArg.ValueArg> temp = listRowCell.Select(x => new SetIngredientAnalysisValuesBatchProcessingArg.ValueArg
        {
            NutrientId = ((BatchProcessingIngredientAnalysisPerNutrientRow)x.CurrentRow).NutrientId,
            EditValue = (double?)x.CellValue,
        }).ToList();
        SetIngredientAnalysisValuesBatchProcessingArg arg = new(nutrientRows.First().IngredientId
                                                              , nutrientRows.First().DisplayValues[counter].OverlayEntityId
                                                              , analysisBaseName
                                                              , temp);
        // Stored before awaiting so that Save can wait for this request to finish.
        SetValueTask = ExecuteFunction(_setIngredientOverlayAnalysisValueBatchProcessing, Entity, arg);
        Entities = (await SetValueTask).Result.Json.FromJson<List<BatchProcessingIngredientAnalysisBaseRow>>();
        // Edited rows are notified first so their cells refresh, then all rows are recalculated
        // from the new Entities.
        nutrientRows.ForEach(x => x.NotifyOfPropertyChange(nameof(x.DisplayValues)));
        CalculateDataRows();

    }

    private async Task ApplyNutrientSelectionTable()
    {
        // A null table makes the comparison false, so the code falls back to all sequenced
        // nutrient ids, as it does for a blocked table; otherwise the table is loaded and its
        // sequence for a null animal type is used.
        List<int> nutrientIds = NutrientSelectionTable?.BlockedBySecurity == false
            ? (await ApiClient.Get<Bestmix.Domain.DomainObjects.NutrientSelectionTable>(NutrientSelectionTable.Id)).NutrientSelectionValues.GetNutrientSequenceForAnimalType(null)
            : await NutrientSelectionTableHelper.GetAllSequencedNutrientIds();
        AnalysisContextSequencer = new(x => x.NutrientId, nutrientIds);
    }
    protected override void SubEntityFolderChanged(NorrorelTranslateToken token, IFolder folder, IEnumerable<int> allFoldersIds)
    {
        // No folder, or a folder whose HierarchicalId is -1, filters on all folder ids; any other
        // folder filters on its own id.
        FolderFilter = folder != null && folder.HierarchicalId != -1 ?
            new NorrorelFilter<BatchProcessingIngredientAnalysisPerNutrientRow>(x => x.Nutrient.FolderId, folder.Id) :
            new NorrorelFilter<BatchProcessingIngredientAnalysisPerNutrientRow>(x => x.Nutrient.FolderId, allFoldersIds);
        // The folder filter replaces the previous one and is combined by And with the current
        // nutrient view filter.
        DataGridContext.FixedFilter = new NorrorelFilter<BatchProcessingIngredientAnalysisPerNutrientRow>(NorrorelBooleanOperator.And, FolderFilter, NutrientViewFilter);
    }

    private async Task GetFiltersFromUserSettings()
    {
        // The key is per ingredient template, so each template remembers its own view.
        NorrorelUserSettingKey userSettingKeyAnalysisFilter = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsIngredient_AnalysisView);
        string valueForKeyFilter = UserSettingsService.Data.GetValueForKey(userSettingKeyAnalysisFilter.Name);
        if (valueForKeyFilter != null)
        {
            NutrientViewName = valueForKeyFilter;
        }

        // Without a stored value, both on-product and on-DM values are shown.
        string strNutrientValueType = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_ShowAnalysisValuesName.Name) ?? BestmixShowAnalysisValues.OnProductAndDm.Name;

        // Values are appended without clearing the list first, so the list only starts out correct
        // if this runs once on an empty list, as OnInitialized does.
        if (BestmixShowAnalysisValues.ShowAnalysisValueOnProduct(strNutrientValueType))
        {
            SelectedNutrientTypeValues.Add(BestmixIngredientNutrientValueType.OnProduct);
        }
        if (BestmixShowAnalysisValues.ShowAnalysisValueOnDm(strNutrientValueType))
        {
            SelectedNutrientTypeValues.Add(BestmixIngredientNutrientValueType.OnDM);
        }

        //Nutrient Selection Table
        NorrorelUserSettingKey userSettingKeyNutrientSelectionTable = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsIngredient_NutrientSelectionTable);
        NutrientSelectionTableSelectionValueCollection possibleNutrientSelectionTables = NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables(_ingredientTemplate);
        // A stored selection table is restored only when the setting exists; the possible tables
        // come from the template.
        if (UserSettingsService.Data.GetValueForKey(userSettingKeyNutrientSelectionTable.Name) is not null)
        {
            await NutrientSelectionTableHelper.SetSelectedNutrientSelectionTable(this, possibleNutrientSelectionTables, userSettingKeyNutrientSelectionTable);
        }
    }

    private async Task BuildAnalysisButtons()
    {
        // The collection holds only the filter button; the selection-table form is exposed
        // separately through NutrientSelectionTableFormContext.
        NorrorelMenuItemCollection buttons = new();
        await CreateAnalysisFilterContext();

        NorrorelMenuFilterButton analysisFilterButton = new(AnalysisFilterDropdownContext);
        // FilterEdited is called on the new context, as the edit handlers do after they change
        // selections.
        analysisFilterButton.Filtercontext.FilterEdited();
        buttons.Add(analysisFilterButton);
        NutrientSelectionTableSelectionValueCollection possibleNutrientSelectionTables = NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables(_ingredientTemplate);
        NutrientSelectionTableFormContext = await NutrientSelectionTableHelper.CreateNutrientSelectionTableFormContext(this, possibleNutrientSelectionTables, SelectNutrientSelectionTable);

        AnalysisButtons = buttons;
    }

    #region filter dropdown
    /// <summary>
    /// Builds two dropdown groups: a single-choice nutrient view combined with Or, and value types
    /// combined with And. Defaults are the All view plus every value type, and the current
    /// selections are copied in by name.
    /// </summary>
    private async Task CreateAnalysisFilterContext()
    {
        NorrorelFilterDropdownContext context = new();
        context.AddEnumFilterCheckFieldsOr(BestmixEntityViewFilter.GetAll(), BestmixEntityViewFilter.GetByName(NutrientViewName), BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Nutrient), OnNutrientViewFilterEdited);

        List<BestmixIngredientNutrientValueType> analyseValueTypes = BestmixIngredientNutrientValueType.GetAll();
        // The spread builds a new list, so the dropdown does not share the
        // SelectedNutrientTypeValues instance.
        context.AddEnumFilterCheckFieldsAnd(analyseValueTypes, [..SelectedNutrientTypeValues], BestmixToken.UiLabel_AnalysisFilter, OnNutrientTypeFilterEdited);
        context.DefaultFilterValues.Add(BestmixEntityViewFilter.All);
        context.DefaultFilterValues.AddRange(analyseValueTypes);
        NutrientViewToken = BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Nutrient);
        NutrientTypeToken = BestmixToken.UiLabel_AnalysisFilter;
        // Both keys are added here because the edit handlers index SelectedFilterValues with them
        // and would fail if they were missing.
        context.SelectedFilterValues.Add(NutrientViewToken, new());
        context.SelectedFilterValues.Add(NutrientTypeToken, new());
        context.SelectedFilterValues[NutrientViewToken].Add(NutrientViewName);
        context.SelectedFilterValues[NutrientTypeToken].AddRange( SelectedNutrientTypeValues.Select(x=>x.Name));
        AnalysisFilterDropdownContext = context;
        // Returns a completed task; nothing here waits on real work.
        await Task.FromResult(true);
    }
    public NorrorelFilterDropdownContext AnalysisFilterDropdownContext
    {
        get => _analysisFilterDropdownContext;
        private set
        {
            if (Equals(_analysisFilterDropdownContext, value))
            {
                return;
            }

            _analysisFilterDropdownContext = value;
            OnPropertyChanged();
        }
    }
    private NorrorelFilterDropdownContext _analysisFilterDropdownContext;
    /// <summary>
    /// Persists the chosen view under the template key, mirrors it in the dropdown and reapplies
    /// the row filter to the grid.
    /// </summary>
    private async Task OnNutrientViewFilterEdited(FilterArgs arg)
    {
        NutrientViewName = arg.FilterFieldName;
        AnalysisFilterDropdownContext.SelectedFilterValues[NutrientViewToken].Clear();
        AnalysisFilterDropdownContext.SelectedFilterValues[NutrientViewToken].Add(NutrientViewName);
        NorrorelUserSettingKey userSettingKey = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsIngredient_AnalysisView);
        UserSettingsService.Data.SetValueForKey(userSettingKey.Name, NutrientViewName);
        // Assumes the filter button is the first NorrorelMenuFilterButton in AnalysisButtons, as
        // BuildAnalysisButtons creates it.
        AnalysisButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
        ApplyFilterNutrientView(DataGridContext);
        await Task.FromResult(true);
    }

    /// <summary>
    /// Rebuilds the selected value types from the checked fields by name and updates the column
    /// flags. Unlike the view choice, this choice is not written to user settings here.
    /// </summary>
    public async Task OnNutrientTypeFilterEdited(IList<FilterArgs> arg)
    {
        SelectedNutrientTypeValues.Clear();
        arg.ForEach(x => SelectedNutrientTypeValues.Add(BestmixIngredientNutrientValueType.GetByName(x.FilterFieldName)));
        VisibleColumnOnProduct = SelectedNutrientTypeValues.Exists(x => x.Name == BestmixIngredientNutrientValueType.OnProduct.Name);
        VisibleColumnOnDm = SelectedNutrientTypeValues.Exists(x => x.Name == BestmixIngredientNutrientValueType.OnDM.Name);
        AnalysisFilterDropdownContext.SelectedFilterValues[NutrientTypeToken].Clear();
        AnalysisFilterDropdownContext.SelectedFilterValues[NutrientTypeToken].AddRange(SelectedNutrientTypeValues.Select(x=>x.Name));
        // Uses the first filter button, the one BuildAnalysisButtons created.
        AnalysisButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
        await Task.FromResult(true);
    }
    #endregion filter dropdown
    #region nutrient selection table
    /// <summary>
    /// Stores the table id, or null when none is chosen, under the template key, and clears any
    /// user sorting before the new sequencer is applied.
    /// </summary>
    private async Task SelectNutrientSelectionTable(ListNutrientSelectionTable nutrientSelectionTable)
    {

        NutrientSelectionTable = nutrientSelectionTable;
        DataGridContext?.ClearUserSorting?.Invoke();
        NorrorelUserSettingKey userSettingKeyNutrientSelectionTable = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsIngredient_NutrientSelectionTable);
        UserSettingsService.Data.SetValueForKey(userSettingKeyNutrientSelectionTable.Name, nutrientSelectionTable?.Id.ToString());
        await ApplyNutrientSelectionTable();
    }
    #endregion nutrient selection table
    #region DataGirdFilter
    /// <summary>
    /// A null context is ignored. Any view other than WithValues gives an empty filter with no row
    /// restriction, while WithValues keeps only rows with a persisted value.
    /// </summary>
    public void ApplyFilterNutrientView(NorrorelGridContext<BatchProcessingIngredientAnalysisPerNutrientRow> dataGridContext)
    {
        if (dataGridContext != null)
        {
            NutrientViewFilter = new NorrorelFilter<BatchProcessingIngredientAnalysisPerNutrientRow>();
            if (NutrientViewName == BestmixEntityViewFilter.WithValues.Name)
            {
                NutrientViewFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasPersistedValue, NorrorelFilterOperator.Equal, true);
            }
            dataGridContext.FixedFilter = new NorrorelFilter<BatchProcessingIngredientAnalysisPerNutrientRow>(NorrorelBooleanOperator.And, FolderFilter, NutrientViewFilter);
        }
    }
    #endregion DataGridFilter
    /// <summary>
    /// Makes the key unique per template: a setting named X for template id 12 of domain type T
    /// becomes X_12_T in the Ingredient category.
    /// </summary>
    private NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey) => NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.Ingredient, $"{userSettingKey.Name}_{TemplateTypedId.Id}_{TemplateTypedId.DomainTypeName}");

}
