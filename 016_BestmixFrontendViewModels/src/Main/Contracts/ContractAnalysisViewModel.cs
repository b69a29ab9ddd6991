/*
 * Drives the analysis tab of a contract editor. It shows a grid of nutrient rows in which each
 * nutrient has two value pairs, on product and on dry matter: read-only values from the ingredient
 * overlay and contract-overlay values that are editable unless the nutrient is locked.
 * PrepareAnalysis builds everything once per opened entity and in a fixed order: load nutrients,
 * restore the view, value-type and nutrient selection table choices from user settings keyed per
 * contract template, then build the filter dropdown, the row sequencer, the rows and the grid
 * context. Edits to contract cells go to the server as a SetAnalysisValues function, after which
 * the contract overlay is recalculated and the existing rows are refilled in place. The folder
 * filter and the entity-view filter are joined with And into the grid's fixed filter, and the
 * sequencer from the chosen selection table sets row order.
 */
#nullable enable

using Norrorel.Framework.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Threading;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Annotations;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Helpers.Contracts;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Microsoft.VisualStudio.Services.Common;
using JetBrains.Annotations;

namespace Bestmix.Frontend.ViewModels.Main.Contracts;

/// <summary>
/// Part view model hosted by a ContractEditViewModel, whose ContractTemplate supplies the
/// MandatoryNST flag and the template id used in every user-setting key; many members use
/// ContractTemplate! and throw if the parent is of another type or has no template.
/// </summary>
public sealed class ContractAnalysisViewModel : EditViewModelPartBase<Contract>, IHasNutrientSelectionTable
{
    /// <summary>
    /// Set when the grid context is built and cleared on entity close; while true,
    /// OnAfterEntityOpen skips a second PrepareAnalysis.
    /// </summary>
    private bool _isInitialized;
    /// <summary>
    /// Menu button wrapping AnalysisFilterDropdownContext; both filter handlers call FilterEdited
    /// on it after changing the selected values, so the button reflects them.
    /// </summary>
    private NorrorelMenuFilterButton? _filterButton;
    /// <summary>
    /// Supplies the UnitSystemId copied into every row when the rows are first created.
    /// </summary>
    private WorkingDataSet? _workingDataSet;
    /// <summary>
    /// Passed to ContractAnalysisHelper when the contract overlay is recalculated after an edit.
    /// </summary>
    private BestmixSharedBusinessServices? _sharedBusinessServices;
    /// <summary>
    /// Fetched once per PrepareAnalysis; feeds the folder tree and the blank rows added for
    /// nutrients that have no analysis entry.
    /// </summary>
    private IList<ListNutrient>? _nutrientList;
    /// <summary>
    /// Folder part of the grid's fixed filter; stays null until the folder tree reports a change.
    /// </summary>
    private NorrorelFilter<OverlayAnalysisValue>? _folderFilter;
    /// <summary>
    /// Entity-view part of the fixed filter; replaced on each ApplyFilterNutrientView.
    /// </summary>
    private NorrorelFilter<OverlayAnalysisValue>? _nutrientViewFilter;

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Field_Analysis;

    /// <summary>
    /// Null when the parent is any other view model; ContractTemplate is then null as well.
    /// </summary>
    public ContractEditViewModel? ContractEditViewModel => ParentViewModel as ContractEditViewModel;
    public ContractTemplate? ContractTemplate => ContractEditViewModel?.ContractTemplate;

    /// <summary>
    /// Set in PrepareAnalysis from the Ingredient_Edit_AnalysisGrid key, which is not made per
    /// template.
    /// </summary>
    IControlUserSetting? _analysisGridUserSettings;

    public IControlUserSetting? AnalysisGridUserSettings
    {
        get => _analysisGridUserSettings;
        set
        {
            // Equals skips PropertyChanged when the same instance or an equal value is assigned
            // again; the properties below follow the same pattern.
            if (Equals(_analysisGridUserSettings, value))
            {
                return;
            }

            _analysisGridUserSettings = value;
            OnPropertyChanged(nameof(AnalysisGridUserSettings));
        }
    }

    /// <summary>
    /// Folder tree over the nutrient list; its callback NutrientFolderChanged rewrites the grid's
    /// fixed filter.
    /// </summary>
    FolderNavigationViewModel<ListNutrient>? _nutrientFolderNavigation;

    public FolderNavigationViewModel<ListNutrient>? NutrientFolderNavigation
    {
        get => _nutrientFolderNavigation;
        set
        {
            if (Equals(_nutrientFolderNavigation, value))
            {
                return;
            }

            _nutrientFolderNavigation = value;
            OnPropertyChanged(nameof(NutrientFolderNavigation));
        }
    }

    /// <summary>
    /// Grid rows, one per nutrient not blocked by security; built once, then updated in place by
    /// later refills.
    /// </summary>
    NorrorelObservableCollection<OverlayAnalysisValue>? _overlayValues;

    public NorrorelObservableCollection<OverlayAnalysisValue>? OverlayValues
    {
        get => _overlayValues;
        set
        {
            if (Equals(_overlayValues, value))
            {
                return;
            }

            _overlayValues = value;
            OnPropertyChanged(nameof(OverlayValues));
        }
    }

    /// <summary>
    /// Null until CreateAndSetAnalysisContext runs, so the filter methods return early before then.
    /// </summary>
    NorrorelGridContext<OverlayAnalysisValue>? _analysisContext;

    public NorrorelGridContext<OverlayAnalysisValue>? AnalysisContext
    {
        get => _analysisContext;
        set
        {
            if (Equals(_analysisContext, value))
            {
                return;
            }

            _analysisContext = value;
            OnPropertyChanged(nameof(AnalysisContext));
        }
    }

    /// <summary>
    /// Starts as the All view's name, may be replaced from user settings, and is compared with
    /// BestmixEntityViewFilter names to choose the view filter and the empty state.
    /// </summary>
    string _nutrientViewName = BestmixEntityViewFilter.All.Name;

    public string NutrientViewName
    {
        get => _nutrientViewName;
        set
        {
            if (string.Equals(_nutrientViewName, value))
            {
                return;
            }

            _nutrientViewName = value;
            OnPropertyChanged(nameof(NutrientViewName));
        }
    }

    /// <summary>
    /// Key of the entity-view group in the dropdown's SelectedFilterValues;
    /// OnNutrientViewFilterEdited looks up the selection set with it.
    /// </summary>
    NorrorelEnum? _nutrientViewToken;

    public NorrorelEnum? NutrientViewToken
    {
        get => _nutrientViewToken;
        private set
        {
            if (Equals(_nutrientViewToken, value))
            {
                return;
            }

            _nutrientViewToken = value;
            OnPropertyChanged(nameof(NutrientViewToken));
        }
    }

    /// <summary>
    /// Value types whose columns are shown; filled from user settings on first load and rebuilt by
    /// OnNutrientTypeFilterEdited. Add and Clear change the list in place, so they raise no
    /// PropertyChanged.
    /// </summary>
    List<BestmixIngredientNutrientValueType> _selectedNutrientTypeValues = [];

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
            OnPropertyChanged(nameof(SelectedNutrientTypeValues));
        }
    }

    /// <summary>
    /// Key of the value-type group in the dropdown's SelectedFilterValues.
    /// </summary>
    NorrorelEnum? _nutrientTypeToken;

    public NorrorelEnum? NutrientTypeToken
    {
        get => _nutrientTypeToken;
        private set
        {
            if (Equals(_nutrientTypeToken, value))
            {
                return;
            }

            _nutrientTypeToken = value;
            OnPropertyChanged(nameof(NutrientTypeToken));
        }
    }

    /// <summary>
    /// Holds both filter groups; built by CreateAnalysisFilterContext and wrapped by _filterButton.
    /// </summary>
    NorrorelFilterDropdownContext? _analysisFilterDropdownContext;

    public NorrorelFilterDropdownContext? AnalysisFilterDropdownContext
    {
        get => _analysisFilterDropdownContext;
        private set
        {
            if (Equals(_analysisFilterDropdownContext, value))
            {
                return;
            }

            _analysisFilterDropdownContext = value;
            OnPropertyChanged(nameof(AnalysisFilterDropdownContext));
        }
    }

    /// <summary>
    /// Queued on the dispatcher of the calling thread. When the lambda finishes, each column's
    /// visibility equals whether its value type is in SelectedNutrientTypeValues: for example, with
    /// only OnDM selected, VisibleColumnOnProduct is false and VisibleColumnOnDm is true. Being
    /// async void, it cannot be awaited.
    /// </summary>
    [UsedImplicitly]
    public async void ApplyColumnVisibility()
    {
        await Dispatcher.CurrentDispatcher.InvokeAsync(() =>
        {
            VisibleColumnOnProduct = !SelectedNutrientTypeValues.Exists(x =>
                x.Name == BestmixIngredientNutrientValueType.OnProduct.Name);
            VisibleColumnOnDm = !SelectedNutrientTypeValues.Exists(x =>
                x.Name == BestmixIngredientNutrientValueType.OnDM.Name);
            VisibleColumnOnProduct = SelectedNutrientTypeValues.Exists(x =>
                x.Name == BestmixIngredientNutrientValueType.OnProduct.Name);
            VisibleColumnOnDm = SelectedNutrientTypeValues.Exists(x =>
                x.Name == BestmixIngredientNutrientValueType.OnDM.Name);
        });
    }

    /// <summary>
    /// Read through WithDynamicIsVisible by the on-product column of both the ingredient and the
    /// contract band.
    /// </summary>
    private bool _visibleColumnOnProduct = true;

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
            OnPropertyChanged(nameof(VisibleColumnOnProduct));
        }
    }

    /// <summary>
    /// Read through WithDynamicIsVisible by the dry-matter column of both bands.
    /// </summary>
    private bool _visibleColumnOnDm = true;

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
            OnPropertyChanged(nameof(VisibleColumnOnDm));
        }
    }

    /// <summary>
    /// Menu items above the grid; BuildAnalysisButtons fills it with the filter button.
    /// </summary>
    NorrorelMenuItemCollection? _analysisButtons;

    public NorrorelMenuItemCollection? AnalysisButtons
    {
        get => _analysisButtons;
        set
        {
            if (Equals(_analysisButtons, value))
            {
                return;
            }

            _analysisButtons = value;
            OnPropertyChanged(nameof(AnalysisButtons));
        }
    }

    /// <summary>
    /// Form for choosing a nutrient selection table; a choice calls SelectNutrientSelectionTable.
    /// </summary>
    INorrorelFormContext? _nutrientSelectionTableFormContext;

    public INorrorelFormContext? NutrientSelectionTableFormContext
    {
        get => _nutrientSelectionTableFormContext;
        private set
        {
            if (Equals(_nutrientSelectionTableFormContext, value))
            {
                return;
            }

            _nutrientSelectionTableFormContext = value;
            OnPropertyChanged(nameof(NutrientSelectionTableFormContext));
        }
    }

    /// <summary>
    /// Chosen table, or null for none. Null makes ApplyNutrientSelectionTable sequence all
    /// nutrients, and non-null makes UpdateEmptyState report NoResults.
    /// </summary>
    ListNutrientSelectionTable? _nutrientSelectionTable;

    public ListNutrientSelectionTable? NutrientSelectionTable
    {
        get => _nutrientSelectionTable;
        set
        {
            if (Equals(_nutrientSelectionTable, value))
            {
                return;
            }

            _nutrientSelectionTable = value;
            OnPropertyChanged(nameof(NutrientSelectionTable));
        }
    }

    /// <summary>
    /// Copied from the contract template in PrepareAnalysis.
    /// </summary>
    private bool _mandatoryNST;

    public bool MandatoryNST
    {
        get => _mandatoryNST;
        set
        {
            if (_mandatoryNST == value)
            {
                return;
            }

            _mandatoryNST = value;
            OnPropertyChanged(nameof(MandatoryNST));
        }
    }

    /// <summary>
    /// Orders rows by a list of nutrient ids. The grid reads it through DynamicSequencer, so
    /// assigning a new instance takes effect without rebuilding the context.
    /// </summary>
    NorrorelSequencer<OverlayAnalysisValue, int>? _analysisContextSequencer;

    public NorrorelSequencer<OverlayAnalysisValue, int>? AnalysisContextSequencer
    {
        get => _analysisContextSequencer;
        set
        {
            if (Equals(_analysisContextSequencer, value))
            {
                return;
            }

            _analysisContextSequencer = value;
            OnPropertyChanged(nameof(AnalysisContextSequencer));
        }
    }

    /// <summary>
    /// Runs the full setup on every call and does not check _isInitialized.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        await PrepareAnalysis();
    }

    /// <summary>
    /// A repeated open without a close in between keeps the current rows, filters and grid.
    /// </summary>
    protected override async Task OnAfterEntityOpen()
    {
        if (_isInitialized)
        {
            return;
        }

        await base.OnAfterEntityOpen();
        await PrepareAnalysis();
    }

    /// <summary>
    /// Clearing the flag lets the next open rebuild everything.
    /// </summary>
    protected override async Task OnBeforeEntityClose()
    {
        await base.OnBeforeEntityClose();
        _isInitialized = false;
    }

    /// <summary>
    /// Order matters. User settings must be read before BuildAnalysisButtons, because the dropdown
    /// is seeded from NutrientViewName and SelectedNutrientTypeValues. ApplyNutrientSelectionTable
    /// uses the table restored from settings. The rows need _nutrientList and _workingDataSet.
    /// ApplyFilterNutrientView does nothing until AnalysisContext exists, so it runs last.
    /// </summary>
    private async Task PrepareAnalysis()
    {
        _workingDataSet = new WorkingDataSet(ClientContext);
        _sharedBusinessServices = new BestmixSharedBusinessServices(SharedBusinessServices);
        AnalysisGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Ingredient_Edit_AnalysisGrid);
        MandatoryNST = ContractTemplate!.MandatoryNST;

        // Awaited before the folder tree and the rows are built, since both read it.
        _nutrientList = await ApiClient.GetListObjects<ListNutrient>();
        NutrientFolderNavigation = new FolderNavigationViewModel<ListNutrient>(_nutrientList, NutrientFolderChanged);
        await GetFiltersFromUserSettings();
        await BuildAnalysisButtons();
        await ApplyNutrientSelectionTable();
        CreateAndSetAnalysisValueCollection();
        CreateAndSetAnalysisContext();
        ApplyFilterNutrientView();
    }

    /// <summary>
    /// Builds the dropdown first because the button's constructor takes it, then builds the
    /// selection-table form, and publishes the items last.
    /// </summary>
    private async Task BuildAnalysisButtons()
    {
        NorrorelMenuItemCollection buttons = [];

        CreateAnalysisFilterContext();
        _filterButton = new NorrorelMenuFilterButton(AnalysisFilterDropdownContext!);
        // Called at once so the new button shows the initial selections.
        _filterButton.Filtercontext.FilterEdited();
        buttons.Add(_filterButton);

        // Only tables allowed by the template are offered; the two false arguments are passed
        // through to the helper unchanged.
        NutrientSelectionTableSelectionValueCollection? possibleNutrientSelectionTables =
            NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables(ContractTemplate!);
        NutrientSelectionTableFormContext =
            await NutrientSelectionTableHelper.CreateNutrientSelectionTableFormContext(this, possibleNutrientSelectionTables, SelectNutrientSelectionTable, false, false);

        AnalysisButtons = buttons;
    }

    /// <summary>
    /// Only PrepareAnalysis calls this here, with refreshFilters false. A saved per-template view
    /// name overrides the All default.
    /// </summary>
    private async Task GetFiltersFromUserSettings(bool refreshFilters = false)
    {
        NorrorelUserSettingKey userSetting = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsContract_AnalysisView);
        string? filterValue = UserSettingsService.Data.GetValueForKey(userSetting.Name);

        if (filterValue != null)
        {
            NutrientViewName = filterValue;
        }

        // On first load the value types come from a user-level ingredient setting, falling back to
        // OnProductAndDm; for example, OnProductAndDm adds both OnProduct and OnDM. They are
        // appended to the existing list. With refreshFilters true the list is left as it is.
        if (!refreshFilters)
        {
            string defaultValue = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_ShowAnalysisValuesName.Name)
                                  ?? BestmixShowAnalysisValues.OnProductAndDm.Name;

            if (BestmixShowAnalysisValues.ShowAnalysisValueOnProduct(defaultValue))
            {
                SelectedNutrientTypeValues.Add(BestmixIngredientNutrientValueType.OnProduct);
            }

            if (BestmixShowAnalysisValues.ShowAnalysisValueOnDm(defaultValue))
            {
                SelectedNutrientTypeValues.Add(BestmixIngredientNutrientValueType.OnDM);
            }
        }

        // Restores the selection table last, so a refresh still reloads it.
        await GetNutrientSelectionTableFromUserSettings(refreshFilters);
    }

    /// <summary>
    /// Builds two groups, the entity view through AddEnumFilterCheckFieldsOr and the value types
    /// through AddEnumFilterCheckFieldsAnd, each with its own handler, and seeds both with the
    /// current state.
    /// </summary>
    private void CreateAnalysisFilterContext()
    {
        NorrorelFilterDropdownContext filterContext = new();

        // GetByName(...)! relies on NutrientViewName matching a defined view name, which holds for
        // the All default and for names written by OnNutrientViewFilterEdited.
        filterContext.AddEnumFilterCheckFieldsOr(
            BestmixEntityViewFilter.GetAll(),
            BestmixEntityViewFilter.GetByName(NutrientViewName)!,
            BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Nutrient),
            OnNutrientViewFilterEdited);

        List<BestmixIngredientNutrientValueType> types = BestmixIngredientNutrientValueType.GetAll();
        filterContext.AddEnumFilterCheckFieldsAnd(
            types,
            SelectedNutrientTypeValues.ToHashSet(),
            BestmixToken.UiLabel_AnalysisFilter,
            OnNutrientTypeFilterEdited);

        // Defaults are the All view plus every value type.
        filterContext.DefaultFilterValues.Add(BestmixEntityViewFilter.All);
        filterContext.DefaultFilterValues.UnionWith(types);

        // The same tokens serve as group labels and as keys into SelectedFilterValues, so the
        // handlers must look them up with these exact instances.
        NutrientViewToken = BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Nutrient);
        NutrientTypeToken = BestmixToken.UiLabel_AnalysisFilter;

        filterContext.SelectedFilterValues.Add(NutrientViewToken, [NutrientViewName]);
        filterContext.SelectedFilterValues.Add(NutrientTypeToken,
            SelectedNutrientTypeValues.Select(x => x.Name).ToHashSet());

        AnalysisFilterDropdownContext = filterContext;
    }

    /// <summary>
    /// Stores the chosen view name, persists it under the per-template key, and mirrors it into the
    /// dropdown; clearing before adding keeps exactly one name in the set. It then notifies the
    /// button and rebuilds the grid's view filter.
    /// </summary>
    private Task OnNutrientViewFilterEdited(FilterArgs arg)
    {
        NutrientViewName = arg.FilterFieldName;
        NorrorelUserSettingKey userSetting = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsContract_AnalysisView);
        UserSettingsService.Data.SetValueForKey(userSetting.Name, NutrientViewName);
        var viewToken = AnalysisFilterDropdownContext!.SelectedFilterValues[NutrientViewToken!];
        viewToken.Clear();
        viewToken.Add(NutrientViewName);
        _filterButton!.Filtercontext.FilterEdited();
        ApplyFilterNutrientView();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Rebuilds the value-type list from the checked fields, sets column visibility and mirrors the
    /// names into the dropdown. For example, if only OnProduct's name arrives, the dry-matter
    /// columns are hidden in both bands. It changes no grid filter and writes no user setting.
    /// </summary>
    private Task OnNutrientTypeFilterEdited(IList<FilterArgs> arg)
    {
        SelectedNutrientTypeValues.Clear();
        // GetByName(...)! relies on every field name being one of the registered value types.
        arg.ForEach(x => SelectedNutrientTypeValues.Add(BestmixIngredientNutrientValueType.GetByName(x.FilterFieldName)!));
        VisibleColumnOnProduct = SelectedNutrientTypeValues.Exists(x =>
            x.Name == BestmixIngredientNutrientValueType.OnProduct.Name);
        VisibleColumnOnDm = SelectedNutrientTypeValues.Exists(x =>
            x.Name == BestmixIngredientNutrientValueType.OnDM.Name);
        var nutTypeToken = AnalysisFilterDropdownContext!.SelectedFilterValues[NutrientTypeToken!];
        nutTypeToken.Clear();
        nutTypeToken.AddRange(SelectedNutrientTypeValues.Select(x => x.Name));
        _filterButton!.Filtercontext.FilterEdited();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Ignores changes that arrive before the grid context exists.
    /// </summary>
    private void NutrientFolderChanged(NorrorelTranslateToken token, IFolder? folder, IEnumerable<int> allFoldersIds)
    {
        if (AnalysisContext == null)
        {
            return;
        }

        // A folder whose HierarchicalId is not -1 filters rows to that folder's id. A null folder
        // or -1 filters on membership in allFoldersIds, with the false flag passed to the filter.
        _folderFilter = folder is { HierarchicalId: not -1 }
            ? new NorrorelFilter<OverlayAnalysisValue>(x => x.Nutrient.FolderId, folder.Id)
            : new NorrorelFilter<OverlayAnalysisValue>(x => x.Nutrient.FolderId, allFoldersIds, false);
        // Combined with the current view filter, so a folder change keeps the chosen view.
        AnalysisContext.FixedFilter = new NorrorelFilter<OverlayAnalysisValue>(
            NorrorelBooleanOperator.And, [_folderFilter, _nutrientViewFilter]);
    }

    /// <summary>
    /// Any view name other than WithValues leaves the view filter empty, so every row passes.
    /// WithValues keeps only rows whose HasPersistedValue is true. The result is joined with the
    /// folder filter, which may still be null.
    /// </summary>
    public void ApplyFilterNutrientView()
    {
        if (AnalysisContext == null)
        {
            return;
        }

        _nutrientViewFilter = new NorrorelFilter<OverlayAnalysisValue>();

        if (NutrientViewName == BestmixEntityViewFilter.WithValues.Name)
        {
            _nutrientViewFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasPersistedValue, NorrorelFilterOperator.Equal, true);
        }

        AnalysisContext.FixedFilter = new NorrorelFilter<OverlayAnalysisValue>(
            NorrorelBooleanOperator.And, [_folderFilter, _nutrientViewFilter]);
    }

    /// <summary>
    /// Without a table it sequences all nutrients through the helper. With a table it loads the
    /// full domain object by id and takes the nutrient order for the animal type from its
    /// NutrientSelectionValues. The sequencer matches rows by NutrientId.
    /// </summary>
    public async Task ApplyNutrientSelectionTable()
    {
        List<int>? nutrientIds;

        if (NutrientSelectionTable == null)
        {
            nutrientIds = await NutrientSelectionTableHelper.GetAllSequencedNutrientIds(false);
        }
        else
        {
            NutrientSelectionTable domainObject = await ApiClient.Get<NutrientSelectionTable>(NutrientSelectionTable.Id);
            nutrientIds = domainObject.NutrientSelectionValues?.GetNutrientSequenceForAnimalType();
        }

        AnalysisContextSequencer = new NorrorelSequencer<OverlayAnalysisValue, int>(x => x.NutrientId, nutrientIds!);
    }

    /// <summary>
    /// Rows are created only on the first call. Every call then refills slot 0 of each row from the
    /// ingredient overlay and slot 1 from the contract overlay.
    /// </summary>
    public void CreateAndSetAnalysisValueCollection()
    {
        if (OverlayValues == null)
        {
            OverlayValues = [];
            // Starts from the entity's analysis entries whose nutrient is not blocked by security.
            AnalysisValueCollection analysisValues = new(Entity!.Analysis.Where(a => !a.Nutrient.BlockedBySecurity));
            HashSet<int> existingNutrientIds = Entity.Analysis
                .Where(a => !a.Nutrient.BlockedBySecurity)
                .Select(x => x.NutrientId)
                .ToHashSet();
            int unitSystemId = _workingDataSet!.UnitSystemId!.Value;
            List<ListNutrient> nutrients = _nutrientList!
                .Where(n => !n.BlockedBySecurity)
                .ToList();
            // HashSet.Add returns false for ids already present, so a blank AnalysisValue is added
            // only for nutrients without an entry. For example, entries {3, 7} and nutrients {3,
            // 5, 7} add only 5.
            analysisValues.AddRange(nutrients
                .Where(x => existingNutrientIds.Add(x.Id))
                .Select(x => new AnalysisValue { NutrientId = x.Id }));
            // Sorts by nutrient id before the rows are made; the displayed order still comes from
            // the sequencer.
            OrderByNutrient(analysisValues);
            OverlayValues.AddRange(analysisValues.Select(x =>
            {
                OverlayAnalysisValue item = new() { NutrientId = x.NutrientId, UnitSystemId = unitSystemId };

                // Two slots per basis: index 0 for the ingredient and index 1 for the contract,
                // matching the bands built in CreateAndSetAnalysisContext.
                for (int i = 0; i < 2; i++)
                {
                    item.DisplayValuesOnProduct.Add(new AnalysisDisplayValue());
                    item.DisplayValuesOnDryMatter.Add(new AnalysisDisplayValue());
                }

                return item;
            }));
        }

        // 0.	Data from ingredient
        Dictionary<int, AnalysisValue> ingredientAnalysisValues = Entity!.IngredientOverlay.Analysis
            .ToDictionary(x => x.NutrientId, x => x);

        // ToDictionary throws on a duplicate NutrientId, so the ingredient overlay must hold at
        // most one value per nutrient.
        foreach (OverlayAnalysisValue item in OverlayValues)
        {
            // A found value is marked read-only on the overlay's own object; a missing one gets an
            // empty placeholder, so the row's slot 0 is still overwritten.
            if (ingredientAnalysisValues.TryGetValue(item.NutrientId, out AnalysisValue? nutrientAnalysisValue))
            {
                nutrientAnalysisValue.IsReadOnlyFE = true;
            }
            else
            {
                nutrientAnalysisValue = new AnalysisValue { DisplayValueOnProduct = new AnalysisDisplayValue(), IsReadOnlyFE = true };
            }

            AnalysisDisplayValue dvDryMatterOnProduct = item.DisplayValuesOnProduct[0];
            dvDryMatterOnProduct.Value = nutrientAnalysisValue.DisplayValueOnProduct.Value;
            dvDryMatterOnProduct.ActualPersistedValue = nutrientAnalysisValue.DisplayValueOnProduct.ActualPersistedValue;
            dvDryMatterOnProduct.IsActuallyPersistedInDatabase = nutrientAnalysisValue.DisplayValueOnProduct.IsActuallyPersistedInDatabase;
            dvDryMatterOnProduct.OverlayMode = nutrientAnalysisValue.DisplayValueOnProduct.OverlayMode;
            dvDryMatterOnProduct.IsOnDryMatterValue = nutrientAnalysisValue.DisplayValueOnProduct.IsOnDryMatterValue;
            // Ingredient cells are always read-only, whatever the source value says.
            dvDryMatterOnProduct.IsReadonly = true;

            AnalysisDisplayValue dvDryMatterOnDryMatter = item.DisplayValuesOnDryMatter[0];
            dvDryMatterOnDryMatter.Value = nutrientAnalysisValue.DisplayValueOnDryMatter.Value;
            dvDryMatterOnDryMatter.ActualPersistedValue = nutrientAnalysisValue.DisplayValueOnDryMatter.ActualPersistedValue;
            dvDryMatterOnDryMatter.IsActuallyPersistedInDatabase = nutrientAnalysisValue.DisplayValueOnDryMatter.IsActuallyPersistedInDatabase;
            dvDryMatterOnDryMatter.OverlayMode = nutrientAnalysisValue.DisplayValueOnDryMatter.OverlayMode;
            dvDryMatterOnDryMatter.IsOnDryMatterValue = nutrientAnalysisValue.DisplayValueOnDryMatter.IsOnDryMatterValue;
            dvDryMatterOnDryMatter.IsReadonly = true;

            // Raised per row so the grid redraws the changed slots.
            item.NotifyOfPropertyChange();
        }

        // 1.	Data from contract overlay
        Dictionary<int, AnalysisValue> contractAnalysisValues = Entity!.ContractOverlay.Analysis
            .ToDictionary(x => x.NutrientId, x => x);

        // A duplicate NutrientId in the contract overlay also makes ToDictionary throw.
        foreach (OverlayAnalysisValue item in OverlayValues)
        {
            ListNutrient nutrient = item.Nutrient;
            // Sums, and ratios without an expression, are locked. For example, a ratio that has an
            // expression stays editable.
            bool lockValue = nutrient.IsSum || (nutrient.IsRatio && !nutrient.HasExpression);

            if (contractAnalysisValues.TryGetValue(item.NutrientId, out AnalysisValue? nutrientAnalysisValue))
            {
                nutrientAnalysisValue.IsReadOnlyFE = lockValue;
            }
            else
            {
                // A placeholder carries the Bestmix origin, so the Source column has an origin
                // even for nutrients the contract has no value for.
                nutrientAnalysisValue = new AnalysisValue
                {
                    DisplayValueOnProduct = new AnalysisDisplayValue(), IsReadOnlyFE = lockValue, AnalysisOriginName = BestmixAnalysisOrigin.Bestmix.Name
                };
            }

            AnalysisDisplayValue dvBestmixOnProduct = item.DisplayValuesOnProduct[1];
            dvBestmixOnProduct.Value = nutrientAnalysisValue.DisplayValueOnProduct.Value;
            dvBestmixOnProduct.AnalysisOriginName = nutrientAnalysisValue.AnalysisOriginName;
            dvBestmixOnProduct.ActualPersistedValue = nutrientAnalysisValue.DisplayValueOnProduct.ActualPersistedValue;
            dvBestmixOnProduct.IsActuallyPersistedInDatabase = nutrientAnalysisValue.DisplayValueOnProduct.IsActuallyPersistedInDatabase;
            dvBestmixOnProduct.OverlayMode = nutrientAnalysisValue.DisplayValueOnProduct.OverlayMode;
            dvBestmixOnProduct.IsOnDryMatterValue = nutrientAnalysisValue.DisplayValueOnProduct.IsOnDryMatterValue;
            // Contract cells are editable unless the nutrient is locked.
            dvBestmixOnProduct.IsReadonly = nutrientAnalysisValue.IsReadOnlyFE;

            AnalysisDisplayValue dvBestmixOnDryMatter = item.DisplayValuesOnDryMatter[1];
            dvBestmixOnDryMatter.Value = nutrientAnalysisValue.DisplayValueOnDryMatter.Value;
            dvBestmixOnDryMatter.AnalysisOriginName = nutrientAnalysisValue.AnalysisOriginName;
            dvBestmixOnDryMatter.ActualPersistedValue = nutrientAnalysisValue.DisplayValueOnDryMatter.ActualPersistedValue;
            dvBestmixOnDryMatter.IsActuallyPersistedInDatabase = nutrientAnalysisValue.DisplayValueOnDryMatter.IsActuallyPersistedInDatabase;
            dvBestmixOnDryMatter.OverlayMode = nutrientAnalysisValue.DisplayValueOnDryMatter.OverlayMode;
            dvBestmixOnDryMatter.IsOnDryMatterValue = nutrientAnalysisValue.DisplayValueOnDryMatter.IsOnDryMatterValue;
            dvBestmixOnDryMatter.IsReadonly = nutrientAnalysisValue.IsReadOnlyFE;

            // Raised per row so the grid redraws the contract slots.
            item.NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// ToList sorts fully before Clear, so the collection is not emptied while the lazy OrderBy
    /// still reads it. A null argument is a no-op.
    /// </summary>
    private static void OrderByNutrient(AnalysisValueCollection? analysisValues)
    {
        if (analysisValues == null)
        {
            return;
        }

        IEnumerable<AnalysisValue> ir = analysisValues.OrderBy(x => x.NutrientId).ToList();
        analysisValues.Clear();
        analysisValues.AddRange(ir);
    }

    private void CreateAndSetAnalysisContext()
    {
        // Set before the context is assigned, so a later OnAfterEntityOpen returns early.
        _isInitialized = true;
        NorrorelGridContext<OverlayAnalysisValue> context = new() { EnableCustomRowColoring = true };

        // Leading fields: the nutrient overview fields, the unit, the number of decimals in
        // internal scope only, and the source origin taken from contract slot 1.
        context.AddSubEntityOverviewFields(anaValue => anaValue.Nutrient);
        context.AddFieldLabel(BestmixToken.Field_Unit, x => x.NutrientDisplayFormatter.WeightBaseUnit.DescriptionOrNoDescription);

        if (NorrorelApplication.CurrentApplication.IsInternalScope)
        {
            context.AddFieldNumericInt(NorrorelTranslateToken.Field_Debug, x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals);
        }

        context.AddFieldLabel(BestmixToken.Field_Source, x => x.DisplayValuesOnProduct[1].AnalysisOrigin!.DisplayValue);

        // All fields added so far go into an unlabelled, fixed band ahead of the ingredient and
        // contract bands.
        NorrorelGridBand noneBand = new(NorrorelTranslateToken.NullToken) { AllowMoving = false };

        foreach (NorrorelGridField field in context.GridFields)
        {
            field.Band = noneBand;
        }

        context.GridBands.Add(noneBand);

        NorrorelGridBand ingredientBand = new(BestmixToken.Field_Ingredient) { AllowMoving = false };
        context.GridBands.Add(ingredientBand);

        NorrorelGridBand contractBand = new(BestmixToken.Field_Contract) { AllowMoving = false };
        context.GridBands.Add(contractBand);

        // Index 0 yields the ingredient band's columns and any other index the contract band's.
        // Each index adds an on-product and a dry-matter column bound to that slot.
        for (int i = 0; i < Entity!.OverlayAnalysisValues.Count; i++)
        {
            // A per-iteration copy so each lambda binds to its own slot.
            int index = i;
            NorrorelGridBand band = index == 0 ? ingredientBand : contractBand;

            // index == 1 is passed as the third argument; only contract cells are decorated;
            // read-only state comes from the slot; visibility reads the column flag each time;
            // edits go to OnValuesEdited with the OnProduct basis.
            context.AddFieldNumeric(BestmixToken.Field_ValueOnProduct, x => x.DisplayValuesOnProduct[index].Value, index == 1, x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals,
                    x => OnValuesEdited(x, BestmixAnalysisBase.OnProduct))
                .WithDecorator(x => GetCellDecoration(x.CurrentRow.DisplayValuesOnProduct[index], index == 1), GetBoundsFieldsForDecorator(index))
                .WithDynamicIsReadonly<OverlayAnalysisValue>(x => x.DisplayValuesOnProduct[index].IsReadonly)
                .WithDynamicIsVisible(() => VisibleColumnOnProduct)
                .WithAutomationId($"{band.Token?.TokenDefaultValue}.DisplayValuesOnProduct")
                .Band = band;

            // Same as the on-product column, but bound to dry-matter slots and the OnDryMatter
            // basis.
            context.AddFieldNumeric(BestmixToken.Field_ValueOnDryMatter, x => x.DisplayValuesOnDryMatter[index].Value, index == 1, x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals,
                    x => OnValuesEdited(x, BestmixAnalysisBase.OnDryMatter))
                .WithDecorator(x => GetCellDecoration(x.CurrentRow.DisplayValuesOnDryMatter[index], index == 1), GetBoundsFieldsForDecorator(index))
                .WithDynamicIsReadonly<OverlayAnalysisValue>(x => x.DisplayValuesOnDryMatter[index].IsReadonly)
                .WithDynamicIsVisible(() => VisibleColumnOnDm)
                .WithAutomationId($"{band.Token?.TokenDefaultValue}.DisplayValuesOnDryMatter")
                .Band = band;
        }

        // Items and sequencer are given as delegates, so replacing OverlayValues or
        // AnalysisContextSequencer needs no rebuild of the context.
        context.DynamicItems = () => OverlayValues;
        context.DynamicSequencer = () => AnalysisContextSequencer;
        context.ShowAutoFilterRow = true;
        context.HideEntitiesBlockedBySecurity = true;
        // The grid layout setting is stored under a per-template key.
        context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(GetOrCreateUserTemplateKey(NorrorelUserSettingKey.GetOrCreateKeyForOverviewGrid<AnalysisValue>()));
        context.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(UpdateEmptyState, EEmptyStatesViewSize.Small));

        AnalysisContext = context;
    }

    /// <summary>
    /// Maps each edited row's nutrient id to its new value; for example, setting nutrient 12 to 4.5
    /// gives {12: 4.5}. It sends that with the basis, recalculates the contract overlay, refills
    /// the rows and tells the parent. The refill waits for the recalculation so it reads updated
    /// overlay values. Each row must be an OverlayAnalysisValue, or the cast throws.
    /// </summary>
    private async Task OnValuesEdited(List<RowCellValue> listRowCell, BestmixAnalysisBase onAnalysis)
    {
        Dictionary<int, double?> changedValues = listRowCell.ToDictionary(x => ((OverlayAnalysisValue)x.CurrentRow).NutrientId, x => (double?)x.CellValue);

        FunctionArgument functionArgument = new FunctionArgument()
            .WithEnum(onAnalysis)
            .WithJsonObject(changedValues);
        await ExecuteFunction(ApiFunction.SetAnalysisValues, Entity!, functionArgument, null);

        await ContractAnalysisHelper.CalculateContractOverlayAnalysis(_sharedBusinessServices!, Entity);
        CreateAndSetAnalysisValueCollection();
        ContractEditViewModel!.OnAnalysisValueChanged();
    }

    /// <summary>
    /// Ingredient cells get a plain decoration. For contract cells NotOverlayedAbsolute is checked
    /// first, so it gives yellow even when Overlay is also set; Overlay alone gives orange;
    /// anything else stays plain.
    /// </summary>
    private static NorrorelGridCellDecoration GetCellDecoration(AnalysisDisplayValue dv, bool decorateOverlay)
    {
        NorrorelGridCellDecoration gridCellDecoration = new();
        if (!decorateOverlay)
        {
            return gridCellDecoration;
        }

        if (dv.OverlayMode.HasFlag(AnalysisOverlayMode.NotOverlayedAbsolute))
        {
            gridCellDecoration.BackgroundColor = BestmixColor.GridCellColorYellow;
        }
        else if (dv.OverlayMode.HasFlag(AnalysisOverlayMode.Overlay))
        {
            gridCellDecoration.BackgroundColor = BestmixColor.Orange;
        }

        return gridCellDecoration;
    }

    /// <summary>
    /// Members passed with each decorator: the persisted values and overlay modes of the given slot
    /// on both bases, plus Tolerance.
    /// </summary>
    private static Expression<Func<OverlayAnalysisValue, object>>[] GetBoundsFieldsForDecorator(int index)
    {
        return
        [
            x => x.DisplayValuesOnDryMatter[index].ActualPersistedValue,
            x => x.DisplayValuesOnProduct[index].ActualPersistedValue,
            x => x.DisplayValuesOnDryMatter[index].OverlayMode,
            x => x.DisplayValuesOnProduct[index].OverlayMode,
            x => x.Tolerance
        ];
    }

    /// <summary>
    /// Leaves the state alone while the manager holds it.
    /// </summary>
    private void UpdateEmptyState(INorrorelGridContext ctx, bool gridFiltersActive)
    {
        if (ctx.EmptyStatesManager.HoldCurrentState)
        {
            return;
        }

        // NoResults when grid filters, a view other than All, or a selection table narrow the
        // rows; Empty otherwise.
        NorrorelViewEmptyState newState = gridFiltersActive == true || NutrientViewName != BestmixEntityViewFilter.All.Name || NutrientSelectionTable != null
            ? NorrorelViewEmptyState.NoResults
            : NorrorelViewEmptyState.Empty;

        ctx.EmptyStatesManager.UpdateState(newState);
    }

    /// <summary>
    /// On a refresh with no saved value nothing changes. Otherwise the helper selects the table
    /// through this view model's IHasNutrientSelectionTable members.
    /// </summary>
    private async Task GetNutrientSelectionTableFromUserSettings(bool refreshFilters)
    {
        NorrorelUserSettingKey userSetting = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsContract_NutrientSelectionTable);
        NutrientSelectionTableSelectionValueCollection possibleNutrientSelectionTables =
            NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables(ContractTemplate!);

        string? filterValue = UserSettingsService.Data.GetValueForKey(userSetting.Name);
        if (refreshFilters && filterValue == null)
        {
            return;
        }

        await NutrientSelectionTableHelper.SetSelectedNutrientSelectionTable(this, possibleNutrientSelectionTables, userSetting);

        // On first load, if nothing was saved but the helper chose a table, its id is saved so the
        // next load restores the same table.
        if (!refreshFilters && filterValue == null && NutrientSelectionTable != null)
        {
            UserSettingsService.Data.SetValueForKey(userSetting.Name, NutrientSelectionTable?.Id.ToString());
        }
    }

    /// <summary>
    /// Callback of the selection-table form. It clears user sorting so the sequencer's order shows,
    /// persists the table id (or null for none) per template, and rebuilds the sequencer.
    /// </summary>
    private async Task SelectNutrientSelectionTable(ListNutrientSelectionTable? nutrientSelectionTable)
    {
        NutrientSelectionTable = nutrientSelectionTable;
        AnalysisContext?.ClearUserSorting?.Invoke();
        NorrorelUserSettingKey userSetting = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsContract_NutrientSelectionTable);
        UserSettingsService.Data.SetValueForKey(userSetting.Name, nutrientSelectionTable?.Id.ToString());
        await ApplyNutrientSelectionTable();
    }

    /// <summary>
    /// Joins the setting name, the template id and the ContractTemplate type name. For example,
    /// setting X with template 42 gives "X_42_" followed by that type name, so each template keeps
    /// separate settings.
    /// </summary>
    private NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
    {
        return NorrorelUserSettingKey.GetOrCreateKey(
            BestmixUserSettingCategory.Contract,
            $"{userSettingKey.Name}_{ContractTemplate!.Id}_{BestmixDomainType.ContractTemplate.Name}");
    }
}
