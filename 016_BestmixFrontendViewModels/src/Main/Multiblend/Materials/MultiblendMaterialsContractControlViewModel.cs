/*
 * Shows a grid of contract rows for a multiblend materials screen, filtered by site and by a
 * contract view (all, agreements or options). When the screen is multi-site, it also keeps a
 * per-site detail control in step with the selected row. InitializeContracts builds the
 * collection, the grid context and the toolbar in that order, then RefreshContracts has the
 * materials controller fill the rows, reapplies the site filter and passes the selected row on to
 * the detail control. Edits to the Use, Min and Max cells go back to the controller as global
 * constraint changes tagged ContractOverview. Changes raised elsewhere come in through
 * OnGlobalMaterialContractConstraintValueChanged. Refreshes requested while the screen is inactive
 * are held in a flag until OnActivated.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings.Controls;
using Norrorel.Framework.Utilities;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Main.Contracts;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Contracts;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials;

public class MultiblendMaterialsContractControlViewModel : ViewModelBase, IMultiblendMaterialsContractControlViewModel
{
    private readonly IMultiblendMaterialsController _materialsController;
    /// <summary>
    /// User setting key that stores the chosen contract view name; OnInitialized reads it and
    /// OnMaterialViewFilterEdited writes it.
    /// </summary>
    private readonly NorrorelUserSettingKey _materialsViewFilterSettingKey;
    private readonly NorrorelUserSettingKey _contractsGridSettingKey;
    private readonly NorrorelUserSettingKey _layoutControlUserSettingKey;

    /// <summary>
    /// When true, the grid gets two extra columns, one for previous-solution consumption and one
    /// for its difference; the flag is also passed to the detail control.
    /// </summary>
    private readonly bool _showCompareWithPreviousSolutionColumns;
    private readonly int _consumptionDecimals;
    private readonly int _priceValuesDecimals;
    /// <summary>
    /// True only while OnInitialized runs InitializeContracts, so the guards in RefreshContracts
    /// and ApplySiteFilter pass during the first load whatever IsInitialized reports at that
    /// moment.
    /// </summary>
    private bool _isInitializing = false;
    /// <summary>
    /// Set by RefreshOnNextActivate when a change arrives while the screen is inactive; OnActivated
    /// refreshes and then clears it.
    /// </summary>
    private bool _refreshMaterials;
    private bool _solutionAvailable;
    /// <summary>
    /// Zero means no row is selected. It is kept apart from the grid's SelectedItem so
    /// ApplySiteFilter can pick the row again after it clears the grid selection.
    /// </summary>
    private int _selectedContractId;
    private IControlUserSetting _layoutControlUserSetting;
    private NorrorelMenuItemCollection _contractsButtons;
    private NorrorelMenuButton _actionsButton;
    private NorrorelGridContext<RecipeMultiblendMaterialContractRow> _contractsContext;
    private RecipeMultiblendMaterialContractRowCollection _contracts;
    private NorrorelFilter<RecipeMultiblendMaterialContractRow> _contractFilter;
    private NorrorelFilter<RecipeMultiblendMaterialContractRow> _materialSiteFilter;
    /// <summary>
    /// Rows whose SiteId equals this value pass the site filter; it is also sent as the site in
    /// constraint edits.
    /// </summary>
    private int _formulaSiteIdForFilter;
    /// <summary>
    /// Only read in this class, where it is sent as the dimension in constraint edit arguments.
    /// </summary>
    private int _dimensionIdForFilter;
    private string _filterViewName;
    /// <summary>
    /// Key into the dropdown's SelectedFilterValues; its set holds exactly one view name.
    /// </summary>
    private NorrorelEnum _filterViewNameToken;
    private NorrorelFilterDropdownContext _materialsFilterDropdownContext;

    public MultiblendMaterialsContractControlViewModel(IMultiblendMaterialsController materialsController,
        NorrorelUserSettingKey materialsViewFilterSettingKey, NorrorelUserSettingKey contractsGridSettingKey,
        NorrorelUserSettingKey contractsDetailPerSiteGridSettingKey,
        NorrorelUserSettingKey layoutControlUserSettingKey, bool showCompareWithPreviousSolutionColumns,
        bool isMultiSite)
    {
        _materialsController = materialsController;
        _materialsViewFilterSettingKey = materialsViewFilterSettingKey;
        _contractsGridSettingKey = contractsGridSettingKey;
        _layoutControlUserSettingKey = layoutControlUserSettingKey;
        _showCompareWithPreviousSolutionColumns = showCompareWithPreviousSolutionColumns;
       
        // Stored as JSON in user settings; when no value is stored the default is 4. It is used
        // for the quantity, consumption, min, max, from and till columns.
        _consumptionDecimals = UserSettingsService.Data
            .GetValueForKey(UserSettingKey.UserSettingsRecipeMultiblend_ConsumptionDecimals.Name)
            ?.FromJson<int>() ?? 4;
        // Same lookup for the price columns, with a default of 2.
        _priceValuesDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>() ?? 2;

        // The detail control exists only for multi-site use; otherwise it stays null, which is why
        // every later call to it is null-checked.
        HasDetail = isMultiSite;
        if (HasDetail)
        {
            ContractsDetailControl = new MultiblendContractsDetailControlViewModel(materialsController,
                contractsDetailPerSiteGridSettingKey, showCompareWithPreviousSolutionColumns, isMultiSite);
            // The detail control is wrapped in an all-active conductor set as ActiveItem, so
            // Caliburn.Micro hosts and activates it as a child of this screen.
            Conductor<IScreen>.Collection.AllActive children = new();
            children.Items.Add(ContractsDetailControl);
            ActiveItem = children;
        }
    }

    #region IScreen
    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Contract;
    #endregion

    public bool SolutionAvailable
    {
        get => _solutionAvailable;
        private set => Set(ref _solutionAvailable, value);
    }

    public int SelectedContractId
    {
        get => _selectedContractId;
        private set => Set(ref _selectedContractId, value);
    }

    /// <summary>
    /// Null when the screen was built for a single site.
    /// </summary>
    public MultiblendContractsDetailControlViewModel ContractsDetailControl { get; }

    public bool HasDetail { get; }

    public IControlUserSetting LayoutControlUserSetting
    {
        get => _layoutControlUserSetting;
        set => Set(ref _layoutControlUserSetting, value);
    }

    public NorrorelMenuItemCollection ContractsButtons
    {
        get => _contractsButtons;
        set => Set(ref _contractsButtons, value);
    }

    protected NorrorelMenuButton ActionsButton
    {
        get => _actionsButton;
        set => Set(ref _actionsButton, value);
    }

    public NorrorelGridContext<RecipeMultiblendMaterialContractRow> ContractsContext
    {
        get => _contractsContext;
        set => Set(ref _contractsContext, value);
    }

    public RecipeMultiblendMaterialContractRowCollection Contracts
    {
        get => _contracts;
        set => Set(ref _contracts, value);
    }

    public NorrorelFilter<RecipeMultiblendMaterialContractRow> ContractFilter
    {
        get => _contractFilter;
        set => Set(ref _contractFilter, value);
    }

    public NorrorelFilter<RecipeMultiblendMaterialContractRow> MaterialSiteFilter
    {
        get => _materialSiteFilter;
        set => Set(ref _materialSiteFilter, value);
    }

    /// <summary>
    /// Filtering picks up this value only when ApplySiteFilter runs, which
    /// OnAfterSiteFilterSelected does right after setting it.
    /// </summary>
    public int FormulaSiteIdForFilter
    {
        get => _formulaSiteIdForFilter;
        set => Set(ref _formulaSiteIdForFilter, value);
    }

    public int DimensionIdForFilter
    {
        get => _dimensionIdForFilter;
        set => Set(ref _dimensionIdForFilter, value);
    }

    public NorrorelFilterDropdownContext MaterialsFilterDropdownContext
    {
        get => _materialsFilterDropdownContext;
        private set => Set(ref _materialsFilterDropdownContext, value);
    }

    public NorrorelEnum FilterViewNameToken
    {
        get => _filterViewNameToken;
        private set => Set(ref _filterViewNameToken, value);
    }

    /// <summary>
    /// Must equal the name of All, Agreement or Option; ApplySiteFilter throws
    /// NotImplementedException for any other value.
    /// </summary>
    public string FilterViewName
    {
        get => _filterViewName;
        set => Set(ref _filterViewName, value);
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        if (HasDetail)
        {
            // The layout setting is loaded only when a detail pane exists to lay out.
            LayoutControlUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(_layoutControlUserSettingKey);
        }
        // The flag must be set before InitializeContracts, because the refresh guards check it.
        _isInitializing = true;
        string? filterViewName = UserSettingsService.Data.GetValueForKey(_materialsViewFilterSettingKey.Name);
        // When nothing is stored the view starts on All.
        FilterViewName = filterViewName ?? BestmixMultiblendViewContracts.All.Name;

        await InitializeContracts();
        _isInitializing = false;
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();

        // Runs a refresh deferred by RefreshOnNextActivate; the flag is cleared only after the
        // refresh has completed.
        if (_refreshMaterials)
        {
            await RefreshContracts();
            _refreshMaterials = false;
        }
    }

    /// <summary>
    /// Rebuilds the collection, grid context and buttons from scratch. Before initialization
    /// nothing happens here, because OnInitialized will do this work itself.
    /// </summary>
    public async Task OnAfterEntityRefresh()
    {
        if (IsInitialized)
            await InitializeContracts();
    }

    /// <summary>
    /// Order matters: the context must exist before the buttons, because the actions button takes
    /// its items from ContractsContext.ContextMenuItems, and RefreshContracts works on that
    /// context.
    /// </summary>
    private async Task InitializeContracts()
    {
        Contracts = new RecipeMultiblendMaterialContractRowCollection();
        ContractsContext = CreateContractsContext();
        CreateAndSetContractButtons();
        await RefreshContracts();
    }

    /// <summary>
    /// The controller fills the existing Contracts collection in place. The site flags and
    /// selection are then recomputed, and the resulting selected row, possibly null, is passed to
    /// the detail control while the busy indicator is shown.
    /// </summary>
    private async Task RefreshContracts()
    {
        if (_isInitializing || IsInitialized)
        {
            using (new BusyIndicator(this, ContractsContext))
            {
                await _materialsController.UpdateMaterialContractRows(Contracts);
                await ApplySiteFilter();
                await SelectedContractChanged(ContractsContext.SelectedItem);
            }
        }
    }

    private async Task ApplySiteFilter()
    {
        if (_isInitializing || IsInitialized)
        {
            ContractsContext.SelectedItem = null;
            // The filter itself is fixed to HasFormulasForSiteFilter == true; what changes is the
            // flag on each row, recomputed below. For example, with site 5 selected, rows with
            // SiteId 5 get true and rows with SiteId 7 get false and are hidden.
            NorrorelFilter<RecipeMultiblendMaterialContractRow> materialSiteFilter = new(x => x.HasFormulasForSiteFilter,
                NorrorelFilterOperator.Equal, true);
            Contracts.ForEach(material =>
                material.HasFormulasForSiteFilter = material.SiteId == FormulaSiteIdForFilter);
            MaterialSiteFilter = materialSiteFilter;

            // This must run after MaterialSiteFilter is assigned, because it combines that filter
            // with the view filter.
            ApplyContractFilter();

            // always select material from viewmodel instead of context, synchronizing could give issues
            var selectedId = SelectedContractId;
            // Mirrors the grid's combined filter, so the row chosen below is one the grid actually
            // shows.
            Predicate<RecipeMultiblendMaterialContractRow> filterPredicate = FilterViewName switch
            {
                _ when FilterViewName == BestmixMultiblendViewContracts.All.Name => x =>
                    x.HasFormulasForSiteFilter,
                _ when FilterViewName == BestmixMultiblendViewContracts.Agreement.Name => x =>
                    x.HasFormulasForSiteFilter
                    && x.IsAgreement,
                _ when FilterViewName == BestmixMultiblendViewContracts.Option.Name => x =>
                    x.HasFormulasForSiteFilter
                    && x.IsOption,
                _ => throw new NotImplementedException("FilterViewName " + FilterViewName)
            };

            // The previous row is restored only if it still passes. Otherwise the first visible
            // row is chosen, or null if none passes. For example, if row 12 at site 5 was selected
            // and the site switches to 7, row 12 fails and the first site-7 row is selected.
            if (selectedId != 0)
            {
                ContractsContext.SelectedItem = Contracts.Where(x => x.Id == selectedId)
                    .Where(x => filterPredicate(x)).FirstOrDefault();
            }
            ContractsContext.SelectedItem ??= Contracts.Where(x => filterPredicate(x)).FirstOrDefault();
        }
    }

    /// <summary>
    /// Forwards the flag to the detail control. Rows are reloaded only when a solution becomes
    /// available after initialization, right away if the screen is active and otherwise on the next
    /// activation.
    /// </summary>
    public async Task SolutionAvailabilityChanged(bool available)
    {
        SolutionAvailable = available;

        if (ContractsDetailControl != null)
            await ContractsDetailControl.SolutionAvailabilityChanged(available);

        if (IsInitialized && available)
            await RefreshInstantlyOrDelayed();
    }

    public void OnGlobalMaterialContractConstraintValueChanged(string eventSourceName,
        string globalConstraintDomainKey)
    {
        // The detail control is told about every event, whatever its source.
        ContractsDetailControl?.OnGlobalContractConstraintValueChanged(eventSourceName, globalConstraintDomainKey);

        // Events caused by this grid's own edits, which SetGlobalMaterialConstraintValue tags as
        // ContractOverview, stop here.
        if (eventSourceName == RecipeMultiblendGlobalMaterialConstraintChangedEventSource
                .ContractOverview.Name)
            return;

        switch (eventSourceName)
        {
            // Only a deferred refresh; RefreshOnNextActivate does nothing while the screen is
            // active.
            case "Overview":
                RefreshOnNextActivate();
                break;
            case "ContractPerSite":
                // Updates in place only the row whose DomainKey matches, and only when the grid is
                // initialized, active and has rows; otherwise the event is ignored here.
                if (IsInitialized && IsActive && Contracts.IsNotNullOrEmpty())
                {
                    var matchingRow = Contracts.FirstOrDefault(row => row.DomainKey == globalConstraintDomainKey);
                    if (matchingRow != null)
                        _materialsController.UpdateRowWithGlobalContractConstraint(matchingRow,
                            globalConstraintDomainKey);
                }

                break;
            case "ContractOverview":
                break;
            default:
                // Any source name not listed above throws.
                throw new System.NotImplementedException("eventSourceName " + eventSourceName);
        }
    }
    
    /// <summary>
    /// Order: store the site, refilter and reselect, tell the detail control, then pass the
    /// resulting selection on.
    /// </summary>
    public async Task OnAfterSiteFilterSelected(int siteId)
    {
        FormulaSiteIdForFilter = siteId;
        await ApplySiteFilter();
        if (ContractsDetailControl != null)
            await ContractsDetailControl.OnAfterSiteFilterSelected(siteId);
        if (IsInitialized)
            await SelectedContractChanged(ContractsContext.SelectedItem);
    }
    
    public void OnAfterBatchWeightChanged()
    {
        // A batch weight change only schedules a refresh for the next activation.
        RefreshOnNextActivate();
    }

    public async Task OnAfterSolutionChanged()
    {
        await RefreshInstantlyOrDelayed();
    }

    /// <summary>
    /// Sets the flag only when initialized and inactive. When the screen is active this does
    /// nothing, so a caller that needs fresh rows now uses RefreshInstantlyOrDelayed.
    /// </summary>
    public void RefreshOnNextActivate()
    {
        if (IsInitialized && IsActive == false)
            _refreshMaterials = true;
    }
    
    protected async Task RefreshInstantlyOrDelayed()
    {
        if (IsInitialized && IsActive)
            await RefreshContracts();
        else
            RefreshOnNextActivate();
    }

    /// <summary>
    /// Builds the contract grid. The Use, Min and Max columns are editable and send edits to
    /// SetGlobalMaterialConstraintValue under their property names; the other columns are display
    /// only.
    /// </summary>
    private NorrorelGridContext<RecipeMultiblendMaterialContractRow> CreateContractsContext()
    {
        NorrorelGridContext<RecipeMultiblendMaterialContractRow> mcc = new();
        mcc.AddFieldCheckBox (BestmixToken.Field_Use, 
            x => x.Use, true, x => SetGlobalMaterialConstraintValue(nameof(RecipeMultiblendMaterialContractRow.Use), x));
        mcc.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
        mcc.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
        mcc.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription)
            .WithIsVisible(false);
        mcc.AddFieldEnumLookup(BestmixToken.UILabel_ContractType, x => x.ContractType, BestmixContractSubType.GetAll())
            .WithIsEditable(false);
        mcc.AddFieldLabel(BestmixToken.Field_Ingredient, x => x.IngredientCodeAndDescription);
        mcc.AddFieldLabel(BestmixToken.Field_Status, x => x.Status);
        mcc.AddFieldNumeric(BestmixToken.Field_Quantity, x => x.Quantity, numberOfDecimals: _consumptionDecimals);

        // Each restrictions decorator below is computed from all three values, so each one gets
        // these three as its dependents.
        var decorationDependents = new System.Linq.Expressions.Expression<System.Func<RecipeMultiblendMaterialContractRow, object>>[]
        {
            x => x.VisualConsumption,
            x => x.VisualMinimum,
            x => x.VisualMaximum,
        };

        mcc.AddFieldNumeric(BestmixToken.Field_Consumption, x => x.VisualConsumption, numberOfDecimals: _consumptionDecimals)
            .WithDecorator(x => MaterialContractRestrictionsDecorator(x, "VisualAmountOnType"),
                decorationDependents);

        // The previous-solution columns are added only when the screen was created with that
        // option.
        if (_showCompareWithPreviousSolutionColumns)
        {
            mcc.AddFieldNumeric(BestmixToken.Field_Consumption, x => x.VisualPreviousSolutionConsumption, numberOfDecimals: _consumptionDecimals)
                .WithHeaderImage(BestmixImage.PreviousSolution);
            mcc.AddFieldNumeric(BestmixToken.Field_Diff_Consumption, x => x.VisualConsumptionDiff, numberOfDecimals: _consumptionDecimals)
                .WithHeaderImage(BestmixImage.PreviousSolution);
        }

        // A user edit of Min goes back as a global constraint change named VisualMinimum; Max
        // below works the same way.
        mcc.AddFieldNumeric(NorrorelTranslateToken.Field_Min, x => x.VisualMinimum, isEditable: true,
            numberOfDecimals: _consumptionDecimals, onGridCellUserEdited: arg =>
                SetGlobalMaterialConstraintValue(nameof(RecipeMultiblendMaterialContractRow.VisualMinimum), arg))
            .WithDecorator(x =>
                    MaterialContractRestrictionsDecorator(x, nameof(RecipeMultiblendMaterialContractRow.VisualMinimum)),
                decorationDependents);

        mcc.AddFieldNumeric(NorrorelTranslateToken.Field_Max, x => x.VisualMaximum, isEditable: true,
            numberOfDecimals: _consumptionDecimals, onGridCellUserEdited: arg =>
                SetGlobalMaterialConstraintValue(nameof(RecipeMultiblendMaterialContractRow.VisualMaximum), arg))
            .WithDecorator(x =>
                    MaterialContractRestrictionsDecorator(x, nameof(RecipeMultiblendMaterialContractRow.VisualMaximum)),
                decorationDependents);

        mcc.AddFieldNumeric(BestmixToken.Field_ContractPrice, x => x.ContractPrice, numberOfDecimals: _priceValuesDecimals);
        mcc.AddFieldNumeric(BestmixToken.Field_CostUnit, x => x.VisualCostPerUnit, numberOfDecimals: _priceValuesDecimals);
        mcc.AddFieldNumeric(BestmixToken.Field_From, x => x.VisualFrom, numberOfDecimals: _consumptionDecimals);
        mcc.AddFieldNumeric(BestmixToken.Field_Till, x => x.VisualTill, numberOfDecimals: _consumptionDecimals);
        mcc.AddFieldNumeric(BestmixToken.Field_LowerPrice, x => x.VisualLowerPrice, numberOfDecimals: _priceValuesDecimals);
        mcc.AddFieldNumeric(BestmixToken.Field_UpperPrice, x => x.VisualUpperPrice, numberOfDecimals: _priceValuesDecimals);

        // These items also become the actions button's menu. Remove acts on all selected rows and
        // is bound to the Delete key; Edit is enabled only while a row is selected.
        mcc.ContextMenuItems = new NorrorelMenuItemCollection
        {
            new NorrorelMenuButton(BestmixToken.Button_RemoveEntities.WithParamsToLower(BestmixDomainType.Contract.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()),NorrorelImage.Delete, 
                CommandBuilder.CreateAsync(async (_) => await Remove(mcc.SelectedItems), key: Key.Delete)),
            new NorrorelMenuButton(BestmixToken.Button_Edit_WithParams.WithParams(BestmixDomainType.Contract.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()),NorrorelImage.Edit, 
                CommandBuilder.CreateAsync(async() => await EditContract(mcc.SelectedItem), () => mcc.SelectedItem != null)),
        };

        // The grid reads rows and the fixed filter through delegates, so it sees whatever
        // Contracts and ContractFilter hold when it calls them, not their values at creation.
        mcc.DynamicItems = () => Contracts;
        mcc.DynamicFixedFilter = () => ContractFilter;
        // A double-click opens the edit dialog; a selection change updates SelectedContractId and
        // the detail control.
        mcc.RowDoubleClicked += EditContract;
        mcc.SelectedItemChanged = SelectedContractChanged;
        mcc.EnableCustomRowColoring = true;
        mcc.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_contractsGridSettingKey);
        mcc.ShowAutoFilterRow = true;
        
        mcc.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(
            DetermineCurrentEmptyStateCallback));

        return mcc;
    }
    
    /// <summary>
    /// Does nothing for an empty selection or when the confirmation is not accepted; a null dialog
    /// result counts as not accepted. After removal it selects a neighbour of the highest removed
    /// index.
    /// </summary>
    private async Task Remove(NorrorelObservableCollection<RecipeMultiblendMaterialContractRow> selectedItems)
    {
        if (!selectedItems.Any())
        {
            return;
        }

        if (!DialogProvider.ShowMessageBox(this,
                BestmixToken.MsgBox_RemoveSelectedEntities.WithParamsToLower(BestmixDomainType.Contract.TranslateToken
                    .TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()),
                BestmixToken.MsgBox_RemoveSelectedEntitiesTitle.WithParamsToLower(
                    BestmixDomainType.Contract.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization())).GetValueOrDefault())
        {
            return;
        }

        HashSet<int> selectedItemIds = selectedItems.Select(x => x.Id).ToHashSet();
        // Highest index among the rows being removed. For example, with rows A, B, C, D and B and
        // C removed, the result is 2; with C and D removed, it is 3.
        var maxIndex = Contracts.Select((contract, index) => (contract.Id, index))
            .Where(tuple => selectedItemIds.Contains(tuple.Id))
            .Max(x => x.index);

        RecipeMultiblendMaterialContractRow? contractToSelect;
        // If the last row is among those removed (C and D in the example), the rows are removed
        // first and the new last row, B, is selected.
        if (maxIndex == Contracts.Count - 1)
        {
            // remove items before index so the last one of remaining items is the one to set
            await RemoveIdsFromCollections(selectedItemIds);
            contractToSelect = Contracts.LastOrDefault();
        }
        else
        {
            // select the item directly after the last removed item, or the first item
            contractToSelect = Contracts.ElementAtOrDefault(maxIndex + 1) ?? Contracts.FirstOrDefault();
            // remove items after
            await RemoveIdsFromCollections(selectedItemIds);
        }

        ContractsContext.SelectedItem = contractToSelect;
    }

    /// <summary>
    /// The controller removes the contracts first, and then the local rows are dropped to match.
    /// </summary>
    private async Task RemoveIdsFromCollections(HashSet<int> ids)
    {
        await _materialsController.RemoveContracts(ids);
        Contracts.RemoveAll(x => ids.Contains(x.Id));
    }

    /// <summary>
    /// Opens the contract editor for the row's Id. Only on a confirmed dialog is the row updated
    /// with the edited contract, its price recomputed for the row's site, and the controller told.
    /// </summary>
    private async Task EditContract(RecipeMultiblendMaterialContractRow selectedItem)
    {
        using (new BusyIndicator(this, ContractsContext))
        {
            ContractEditViewModel dialog = new(selectedItem.Id, ContractOpenedFrom.Multiblend);
            if (await DialogProvider.ShowWindow(dialog, true, this))
            {
                var contract = dialog.Entity;
                // edit contract in context
                selectedItem.SetContract(contract);

                // update visualpricepersite
                selectedItem.SetContractPrice(contract.PriceData.VisualPriceForSite(selectedItem.SiteId));
                await _materialsController.UpdateContractAfterEdit(contract);
            }
        }
    }

    /// <summary>
    /// Conditional formatting stays disabled for the whole call. The argument combines the row's
    /// material, the current site and dimension filters, the constraint type derived from the row's
    /// contract type name, the edited field name and the new value; rows of other types are
    /// ignored.
    /// </summary>
    private async Task SetGlobalMaterialConstraintValue(string fieldName, RowCellValue arg)
    {
        using (new ConditionalFormattingDisabler(ContractsContext))
        {
            if (arg.CurrentRow is RecipeMultiblendMaterialContractRow row)
            {
                var contractSubType = RecipeMultiblendMaterialsHelper.GetGlobalConstraintTypeForContractSubTypeName(row.ContractTypeName);
                var args = new RecipeMultiblendSetGlobalMaterialContractConstraintValueArg(row.MaterialTypedId,
                    FormulaSiteIdForFilter, DimensionIdForFilter, contractSubType.Name, fieldName,
                    arg.CellValue);
                await _materialsController.OnGlobalMaterialContractConstraintValueEdited(args,
                    RecipeMultiblendGlobalMaterialConstraintChangedEventSource.ContractOverview);
            }
        }
    }
    /// <summary>
    /// Hands the row's minimum, maximum and consumption to the shared restrictions decorator, with
    /// the field name choosing which cell is decorated; the cast expects only contract rows.
    /// </summary>
    private static NorrorelGridCellDecoration MaterialContractRestrictionsDecorator(RowCellValue arg, string fieldName)
    {
        var currentRow = (RecipeMultiblendMaterialContractRow)arg.CurrentRow;
        var visualMinimum = currentRow.VisualMinimum;
        var visualMaximum = currentRow.VisualMaximum;
        var visualAmount = currentRow.VisualConsumption;
        RestrictionsDecoratorArg decoratorArg = new (fieldName, visualMinimum, visualMaximum, null, null, visualAmount, currentRow);
        return CommonGridCellDecorators.RestrictionsDecorator(decoratorArg);
    }

    /// <summary>
    /// A null row gives id 0 and a null caption. Otherwise the caption is code, a dash and the
    /// description with custom format tags removed; for example, code C1 and description Wheat give
    /// "C1 - Wheat".
    /// </summary>
    private async Task SelectedContractChanged(RecipeMultiblendMaterialContractRow row)
    {
        SelectedContractId = row == null ? 0 : row.Id;
        if (ContractsDetailControl != null)
        {
            var selectedContractOverviewDisplayValue = row == null ? null :
                $"{row.Code} - {row.Description.DescriptionOrNoDescription().WithoutCustomFormatTags()}";
            await ContractsDetailControl.SelectedContractChanged(row?.MaterialTypedId, selectedContractOverviewDisplayValue);
        }
    }

    /// <summary>
    /// Leaves a held state untouched. It shows NoResults when grid filters are active or the view
    /// is not All, and Empty otherwise.
    /// </summary>
    private void DetermineCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
    {
        if (ctx.EmptyStatesManager.HoldCurrentState)
            return;

        if (gridFiltersActive || FilterViewName != BestmixMultiblendViewContracts.All.Name)
        {
            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
        }
        else
        {
            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
        }
    }

    /// <summary>
    /// The toolbar is plus, filter and actions, in that order. The actions menu is taken from the
    /// grid's context menu, so ContractsContext must already exist. FilterEdited is called once
    /// here after the dropdown's selected value has been seeded.
    /// </summary>
    private void CreateAndSetContractButtons()
    {
        NorrorelMenuItem plusButton = CreatePlusButton();

        MaterialsFilterDropdownContext = CreateConstraintsFilterContext();
        NorrorelMenuFilterButton filterMenuButton = new(MaterialsFilterDropdownContext);
        filterMenuButton.Filtercontext.FilterEdited();

        ActionsButton = new NorrorelMenuButton(NorrorelTranslateToken.Button_Actions, NorrorelImage.Dots, null, () => true)
        {
            Items = ContractsContext?.ContextMenuItems
        };

        ContractsButtons = new NorrorelMenuItemCollection { plusButton, filterMenuButton, ActionsButton };
    }

    /// <summary>
    /// Lists all contract views with the current one checked and All as the default. The selected
    /// set under FilterViewNameToken starts with only FilterViewName.
    /// </summary>
    private NorrorelFilterDropdownContext CreateConstraintsFilterContext()
    {
        var context = new NorrorelFilterDropdownContext();

        context.AddEnumFilterCheckFieldsOr(BestmixMultiblendViewContracts.GetAll(),
            BestmixMultiblendViewContracts.GetByName(FilterViewName), BestmixToken.UiLabel_ContractsView,
            OnMaterialViewFilterEdited);
        context.DefaultFilterValues.Add(BestmixMultiblendViewContracts.All);
       
        FilterViewNameToken = BestmixToken.UiLabel_MaterialView;
        context.SelectedFilterValues.Add(FilterViewNameToken, new HashSet<string>());
        context.SelectedFilterValues[FilterViewNameToken].Add(FilterViewName);
        return context;
    }

    // Callback for when a user selects a different constraint view
    private Task OnMaterialViewFilterEdited(FilterArgs args)
    {
        // The choice is stored without notifying the control, and the selected set is reset to
        // just this name. Only the grid filter is rebuilt; the selection is not picked again as
        // ApplySiteFilter would do.
        FilterViewName = args.FilterFieldName;
        UserSettingsService.Data.SetValueForKey(_materialsViewFilterSettingKey.Name, FilterViewName, notifyControl: false);

        MaterialsFilterDropdownContext.SelectedFilterValues[FilterViewNameToken].Clear();
        MaterialsFilterDropdownContext.SelectedFilterValues[FilterViewNameToken].Add(FilterViewName);

        // The filter button always exists here, because CreateAndSetContractButtons places it in
        // ContractsButtons.
        var button = ContractsButtons.OfType<NorrorelMenuFilterButton>().First();
        button.Filtercontext.FilterEdited();
        ApplyContractFilter();
        return Task.CompletedTask;
    }

    private NorrorelMenuItem CreatePlusButton()
    {
        NorrorelTranslateToken tooltipToken = BestmixToken.UILabel_Add.WithParams(BestmixDomainType.Contract.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());

        // The plus button opens a searchable flyout of contracts; confirmed choices arrive in
        // OnContractsToAddSelected.
        var contractsToAddFlyoutViewModel = SelectModelsFromSearchableFlyoutViewModelBuilder
            .Create<ListContract>();
        contractsToAddFlyoutViewModel.EntitiesSelected += OnContractsToAddSelected;

        return NorrorelPlusButtonBuilder.Create(tooltipToken, contractsToAddFlyoutViewModel);
    }

    /// <summary>
    /// Event handler, so it is async void. An empty choice does nothing; otherwise the controller
    /// adds the contracts by id and the grid is reloaded.
    /// </summary>
    private async void OnContractsToAddSelected(object sender, EntitiesSelectedEventArgs args)
    {
        var ids = args.Entities.Select(x => x.Id).ToList();
        
        if (ids.Any())
        {
            await _materialsController.AddContracts(ids);
            await RefreshContracts();
        }
    }

    /// <summary>
    /// Joins the site filter with the view filter using And. All adds no field, so under All only
    /// the site filter restricts rows.
    /// </summary>
    private void ApplyContractFilter()
    {
        NorrorelFilter<RecipeMultiblendMaterialContractRow> agreementOrOptionFilter = new();

        if (FilterViewName == BestmixMultiblendViewContracts.Agreement.Name)
        {
            agreementOrOptionFilter.AddFilterField(NorrorelBooleanOperator.And,
                filterProperty: x => x.IsAgreement,
                operation: NorrorelFilterOperator.Equal, filterValue: true);
        }
        else if (FilterViewName == BestmixMultiblendViewContracts.Option.Name)
        {
            agreementOrOptionFilter.AddFilterField(NorrorelBooleanOperator.And,
                filterProperty: x => x.IsOption,
                operation: NorrorelFilterOperator.Equal, filterValue: true);
        }

        ContractFilter = new NorrorelFilter<RecipeMultiblendMaterialContractRow>(NorrorelBooleanOperator.And,
            MaterialSiteFilter, agreementOrOptionFilter);
    }

    public void ClearSensitivity() => ClearAllSensitivity();

    private static void ClearSensitivity(RecipeMultiblendMaterialContractRow row)
    {
        // nothing yet
    }

    public void ClearAllSensitivity()
    {
        // The per-row step currently does nothing, so only the detail control is really cleared.
        Contracts?.ForEach(ClearSensitivity);
        ContractsDetailControl?.ClearAllSensitivity();
    }

    public void ClearPreviousSolution()
    {
        // Nulls the previous-solution consumption on every row, then clears the detail control the
        // same way.
        Contracts?.ForEach(x => x.VisualPreviousSolutionConsumption = null);
        ContractsDetailControl?.ClearPreviousSolution();
    }
}
