/*
 * Drives the analysis tab of a lot edit screen: it shows a grid that sets the product or
 * ingredient analysis beside the lot's own analysis, per nutrient, both on product and on dry
 * matter. PrepareAnalysis runs the set-up chain in a fixed order: user settings and filters, then
 * the filter button and the nutrient selection table form, then the row sequence, then the row
 * collection, then the grid context, and last the view filter. The grid reads OverlayValues and
 * AnalysisContextSequencer through lambdas, so later replacements of either are picked up. When a
 * lot value is edited, ValuesEdited sends it to the server, which recalculates the overlay
 * analysis, and then refreshes the rows in place.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using System.Linq.Expressions;
using System.Windows.Threading;

namespace Bestmix.Frontend.ViewModels.Procision.Lots;

/// <summary>
/// Works on the Lot entity of its parent edit screen. Most state sits in change-notifying
/// properties so the view can bind to them. _isInitialized stops the set-up chain from running
/// twice for the same open entity.
/// </summary>
public sealed class LotAnalysisViewModel : EditViewModelPartBase<Lot>, IHasNutrientSelectionTable
{
    /// <summary>
    /// Set-up order matters: the filter fields below must be set before the grid context is built,
    /// or the first FixedFilter is built from nulls.
    /// </summary>
    private IControlUserSetting? _analysisGridUserSettings;
    private FolderNavigationViewModel<ListNutrient>? _nutrientFolderNavigation;
    /// <summary>
    /// Defaults to the "All" entity view until a stored user setting replaces it in
    /// GetFiltersFromUserSettings.
    /// </summary>
    private string _nutrientViewName = BestmixEntityViewFilter.All.Name;
    private NorrorelObservableCollection<OverlayAnalysisValue>? _overlayValues;
    private NorrorelGridContext<OverlayAnalysisValue>? _analysisContext;
    /// <summary>
    /// The selected value kinds (on product, on dry matter) are changed in place; replacing the
    /// list is the only thing that raises a change notification.
    /// </summary>
    private List<BestmixIngredientNutrientValueType> _selectedNutrientTypeValues = [];
    private NorrorelEnum? _nutrientViewToken;
    private NorrorelEnum? _nutrientTypeToken;
    private NorrorelFilterDropdownContext? _analysisFilterDropdownContext;
    /// <summary>
    /// These two flags drive the visibility of the value columns and the tolerance bands. The grid
    /// reads them through WithDynamicIsVisible lambdas.
    /// </summary>
    private bool _visibleColumnOnProduct = true;
    private bool _visibleColumnOnDm = true;
    private NorrorelMenuItemCollection? _analysisButtons;
    private INorrorelFormContext? _nutrientSelectionTableFormContext;
    private ListNutrientSelectionTable? _nutrientSelectionTable;
    private bool _mandatoryNST;
    private NorrorelSequencer<OverlayAnalysisValue, int>? _analysisContextSequencer;

    public override NorrorelTranslateToken? DisplayToken => BestmixToken.Field_Analysis;
    public LotEditViewModel? LotEditViewModel => ParentViewModel as LotEditViewModel;
    /// <summary>
    /// Assumes the parent is a LotEditViewModel. If it is not, LotEditViewModel is null and this
    /// getter throws.
    /// </summary>
    public LotTemplate LotTemplate => LotEditViewModel.LotTemplate;

    /// <summary>
    /// Each property setter below keeps the same rule: it returns early when the new value equals
    /// the old one, so OnPropertyChanged fires only on a real change.
    /// </summary>
    public IControlUserSetting? AnalysisGridUserSettings
    {
        get => _analysisGridUserSettings;
        set
        {
            if (Equals(_analysisGridUserSettings, value)) return;
            _analysisGridUserSettings = value;
            OnPropertyChanged();
        }
    }
     
    public FolderNavigationViewModel<ListNutrient>? NutrientFolderNavigation
    {
        get => _nutrientFolderNavigation;
        set
        {
            if (Equals(_nutrientFolderNavigation, value)) return;
            _nutrientFolderNavigation = value;
            OnPropertyChanged();
        }
    }

    public NorrorelObservableCollection<OverlayAnalysisValue>? OverlayValues
    {
        get => _overlayValues;
        set
        {
            if (Equals(_overlayValues, value)) return;
            _overlayValues = value;
            OnPropertyChanged();
        }
    }

    public NorrorelGridContext<OverlayAnalysisValue>? AnalysisContext
    {
        get => _analysisContext;
        set
        {
            if (Equals(_analysisContext, value)) return;
            _analysisContext = value;
            OnPropertyChanged();
        }
    }

    public string NutrientViewName
    {
        get => _nutrientViewName;
        set
        {
            // Ordinal comparison: a name that differs only in case counts as a change.
            if (string.Equals(_nutrientViewName, value, StringComparison.Ordinal)) return;
            _nutrientViewName = value;
            OnPropertyChanged();
        }
    }
    
    public NorrorelEnum? NutrientViewToken
    {
        get => _nutrientViewToken;
        private set
        {
            if (Equals(_nutrientViewToken, value)) return;
            _nutrientViewToken = value;
            OnPropertyChanged();
        }
    }
    
    /// <summary>
    /// Equals compares list references here, so Add or Clear on the existing list raises no
    /// notification.
    /// </summary>
    public List<BestmixIngredientNutrientValueType> SelectedNutrientTypeValues
    {
        get => _selectedNutrientTypeValues;
        set
        {
            if (Equals(_selectedNutrientTypeValues, value)) return;
            _selectedNutrientTypeValues = value;
            OnPropertyChanged();
        }
    }
    
    public NorrorelEnum? NutrientTypeToken
    {
        get => _nutrientTypeToken;
        private set
        {
            if (Equals(_nutrientTypeToken, value)) return;
            _nutrientTypeToken = value;
            OnPropertyChanged();
        }
    }

    public NorrorelFilterDropdownContext? AnalysisFilterDropdownContext
    {
        get => _analysisFilterDropdownContext;
        private set
        {
            if (Equals(_analysisFilterDropdownContext, value)) return;
            _analysisFilterDropdownContext = value;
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

    public NorrorelMenuItemCollection? AnalysisButtons
    {
        get => _analysisButtons;
        set
        {
            if (Equals(_analysisButtons, value)) return;
            _analysisButtons = value;
            OnPropertyChanged();
        }
    }

    public INorrorelFormContext? NutrientSelectionTableFormContext
    {
        get => _nutrientSelectionTableFormContext;
        private set
        {
            if (Equals(_nutrientSelectionTableFormContext, value)) return;
            _nutrientSelectionTableFormContext = value;
            OnPropertyChanged();
        }
    }

    public ListNutrientSelectionTable? NutrientSelectionTable
    {
        get => _nutrientSelectionTable;
        set
        {
            if (Equals(_nutrientSelectionTable, value)) return;
            _nutrientSelectionTable = value;
            OnPropertyChanged();
        }
    }

    public bool MandatoryNST
    {
        get => _mandatoryNST;
        set
        {
            if (_mandatoryNST == value) return;
            _mandatoryNST = value;
            OnPropertyChanged();
        }
    }

    public NorrorelSequencer<OverlayAnalysisValue, int>? AnalysisContextSequencer
    {
        get => _analysisContextSequencer;
        set
        {
            if (Equals(_analysisContextSequencer, value)) return;
            _analysisContextSequencer = value;
            OnPropertyChanged();
        }
    }
    
    /// <summary>
    /// Holds the full nutrient list loaded from the API. It feeds both the folder navigation and
    /// the padding of rows for nutrients that have no analysis.
    /// </summary>
    private IList<ListNutrient>? NutrientList
    {
        get => _nutrientList;
        set
        {
            if (Equals(_nutrientList, value)) return;
            _nutrientList = value;
            OnPropertyChanged();
        }
    }
    
    /// <summary>
    /// FolderFilter and NutrientViewFilter are always combined with And into
    /// AnalysisContext.FixedFilter. Either may still be null when the other is applied.
    /// </summary>
    private NorrorelFilter<OverlayAnalysisValue>? FolderFilter
    {
        get => _folderFilter;
        set
        {
            if (Equals(_folderFilter, value)) return;
            _folderFilter = value;
            OnPropertyChanged();
        }
    }

    private NorrorelFilter<OverlayAnalysisValue>? NutrientViewFilter
    {
        get => _nutrientViewFilter;
        set
        {
            if (Equals(_nutrientViewFilter, value)) return;
            _nutrientViewFilter = value;
            OnPropertyChanged();
        }
    }
    
    /// <summary>
    /// A fresh working data set per PrepareAnalysis. Only its UnitSystemId is read, when rows are
    /// created.
    /// </summary>
    private WorkingDataSet? Wds
    {
        get => _wds;
        set
        {
            if (Equals(_wds, value)) return;
            _wds = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// First-time path: base initialisation, then the full set-up chain.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        await PrepareAnalysis();
    }

    /// <summary>
    /// Skips the set-up chain when it already ran for this open entity, for example through
    /// OnInitialized. The flag is reset in OnBeforeEntityClose.
    /// </summary>
    protected override async Task OnAfterEntityOpen()
    {
        if (_isInitialized) return;
        await PrepareAnalysis();
    }

    /// <summary>
    /// After a refresh, only the tolerance objects are reassigned to the existing rows. The rows
    /// themselves are not rebuilt here.
    /// </summary>
    protected override async Task OnAfterEntityRefresh()
    {
        await base.OnAfterEntityRefresh();

        if (Entity.NutrientToleranceTableId != null)
        {
            UpdateTolerance();
        }
    }

    /// <summary>
    /// Calls the base open handler itself, because OnAfterEntityOpen is overridden and does not
    /// call it. Each later step needs the earlier ones: BuildAnalysisButtons reads the filters
    /// loaded from user settings, and the row collection needs NutrientList and Wds.
    /// ApplyFilterNutrientView returns at once unless CreateAndSetAnalysisContext has already set
    /// AnalysisContext.
    /// </summary>
    public async Task PrepareAnalysis()
    {
        await base.OnAfterEntityOpen();
        Wds = new WorkingDataSet(ClientContext);

        AnalysisGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Ingredient_Edit_AnalysisGrid);
        // Whether a nutrient selection table is mandatory comes from the lot template, not from
        // the user.
        MandatoryNST = LotTemplate.MandatoryNST;
        NutrientList = await ApiClient.GetListObjects<ListNutrient>(null);
        // NutrientFolderChanged is the callback the folder navigation invokes when the user picks
        // a folder.
        NutrientFolderNavigation = new FolderNavigationViewModel<ListNutrient>(NutrientList, NutrientFolderChanged);
        await GetFiltersFromUserSettings(false);
        await BuildAnalysisButtons();
        await ApplyNutrientSelectionTable();
        CreateAndSetAnalysisValueCollection();
        CreateAndSetAnalysisContext();
        ApplyFilterNutrientView();
    }

    protected override async Task OnBeforeEntityClose()
    {
        await base.OnBeforeEntityClose();
        _isInitialized = false;
    }

    /// <summary>
    /// Recomputes both column visibility flags from SelectedNutrientTypeValues on the current
    /// thread's dispatcher. The values set last, from the Exists checks, are the ones that stay.
    /// </summary>
    public async void ApplyColumnVisibility()
    {
        await Dispatcher.CurrentDispatcher.InvokeAsync(() => 
        {
            VisibleColumnOnProduct = !SelectedNutrientTypeValues.Exists(x => x.Name == BestmixIngredientNutrientValueType.OnProduct.Name);
            VisibleColumnOnDm = !SelectedNutrientTypeValues.Exists(x => x.Name == BestmixIngredientNutrientValueType.OnDM.Name);
            VisibleColumnOnProduct = SelectedNutrientTypeValues.Exists(x => x.Name == BestmixIngredientNutrientValueType.OnProduct.Name);
            VisibleColumnOnDm = SelectedNutrientTypeValues.Exists(x => x.Name == BestmixIngredientNutrientValueType.OnDM.Name);
        });
    }

    /// <summary>
    /// Reads the stored entity view name and, on a first load only, the stored
    /// on-product/on-dry-matter choice. It then goes on to the nutrient selection table setting.
    /// </summary>
    private async Task GetFiltersFromUserSettings(bool refreshFilters = false)
    {
        var ingredientAnalysisViewKey = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsLot_AnalysisView);

        // With no stored value, NutrientViewName keeps its current value, which starts as "All".
        var selectedValue = UserSettingsService.Data.GetValueForKey(ingredientAnalysisViewKey.Name);
        if (selectedValue != null)
        {
            NutrientViewName = selectedValue;
        }
        if (!refreshFilters)
        {
            // Falls back to showing both kinds when nothing is stored. For example, a stored key
            // that allows both adds OnProduct and then OnDM to the list.
            var showValueKey = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_ShowAnalysisValuesName.Name) ?? BestmixShowAnalysisValues.OnProductAndDm.Name;
            if (BestmixShowAnalysisValues.ShowAnalysisValueOnProduct(showValueKey))
            {
                SelectedNutrientTypeValues.Add(BestmixIngredientNutrientValueType.OnProduct);
            }
            if (BestmixShowAnalysisValues.ShowAnalysisValueOnDm(showValueKey))
            {
                SelectedNutrientTypeValues.Add(BestmixIngredientNutrientValueType.OnDM);
            }
        }
        await GetNutrientSelectionTableFromUserSettings(refreshFilters);
    }

    /// <summary>
    /// Chooses the nutrient selection table from user settings, within the tables the lot template
    /// allows.
    /// </summary>
    private async Task GetNutrientSelectionTableFromUserSettings(bool refreshFilters)
    {
        var userSettingKey = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsLot_NutrientSelectionTable);
        var availableTemplates = NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables(LotTemplate);

        var selectedValue = UserSettingsService.Data.GetValueForKey(userSettingKey.Name);

        // A refresh with nothing stored leaves the current table untouched.
        if (refreshFilters && selectedValue == null) return;
        await NutrientSelectionTableHelper.SetSelectedNutrientSelectionTable(this, availableTemplates, userSettingKey);
        // On a first load with nothing stored, whatever table the helper chose is written back, so
        // the same table is used next time.
        if (!refreshFilters && selectedValue == null && NutrientSelectionTable != null)
        {
            UserSettingsService.Data.SetValueForKey(userSettingKey.Name, NutrientSelectionTable?.Id.ToString());
        }
    }

    /// <summary>
    /// Scopes a setting key to the lot template. The name is "{base key}_{template Id}_{LotTemplate
    /// type name}" in the Lot category, so lots of templates 3 and 4 keep separate grid layouts and
    /// filters.
    /// </summary>
    private NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
    {
        return NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.Lot, $"{userSettingKey.Name}_{LotTemplate.Id}_{BestmixDomainType.LotTemplate.Name}");
    }

    /// <summary>
    /// Does nothing until the grid exists. A real folder (HierarchicalId not -1) filters rows to
    /// that folder's Id. Otherwise the rows are filtered against all folder Ids passed in.
    /// </summary>
    private void NutrientFolderChanged(NorrorelTranslateToken? token, IFolder? folder, IEnumerable<int> allFoldersIds)
    {
        if (AnalysisContext != null)
        {
            FolderFilter = folder != null && folder.HierarchicalId != -1
                ? new NorrorelFilter<OverlayAnalysisValue>(x => x.Nutrient!.FolderId, folder.Id)
                : new NorrorelFilter<OverlayAnalysisValue>(x => x.Nutrient!.FolderId, allFoldersIds, false);

            // Rebuilds the fixed filter so that the folder filter and the current view filter
            // apply together.
            AnalysisContext.FixedFilter = new NorrorelFilter<OverlayAnalysisValue>(NorrorelBooleanOperator.And, FolderFilter, NutrientViewFilter);
        }
    }

    /// <summary>
    /// Rebuilds the view filter from NutrientViewName. "WithValues" keeps only rows with a
    /// persisted value, and any other view name adds no condition. The result is then combined with
    /// the current folder filter.
    /// </summary>
    public void ApplyFilterNutrientView()
    {
        if (AnalysisContext == null) return;
        NutrientViewFilter = new NorrorelFilter<OverlayAnalysisValue>();
        if (NutrientViewName == BestmixEntityViewFilter.WithValues.Name)
        {
            NutrientViewFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasPersistedValue, NorrorelFilterOperator.Exactly, true, NorrorelFilterFieldParenthesisMode.None);
        }
        AnalysisContext.FixedFilter = new NorrorelFilter<OverlayAnalysisValue>(NorrorelBooleanOperator.And, FolderFilter, NutrientViewFilter);
    }

    /// <summary>
    /// Builds the single filter dropdown with two groups. The entity view group is one-of (Or),
    /// seeded from NutrientViewName. The value kind group is a set of checks (And), seeded from
    /// SelectedNutrientTypeValues. Both edit callbacks write back into this context's
    /// SelectedFilterValues under the tokens stored here.
    /// </summary>
    private void CreateAnalysisFilterContext()
    {
        var analysisViewFilterContext = new NorrorelFilterDropdownContext();
        analysisViewFilterContext.AddEnumFilterCheckFieldsOr(
            BestmixEntityViewFilter.GetAll(), 
            BestmixEntityViewFilter.GetByName(NutrientViewName),
            BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Nutrient),
            OnNutrientViewFilterEdited);

        List<BestmixIngredientNutrientValueType> listOfNutrientTypes = BestmixIngredientNutrientValueType.GetAll();
        analysisViewFilterContext.AddEnumFilterCheckFieldsAnd(
            listOfNutrientTypes, SelectedNutrientTypeValues.ToHashSet(),
            BestmixToken.UiLabel_AnalysisFilter,
            OnNutrientTypeFilterEdited);


        // The defaults are the "All" view plus every value kind. They describe the unfiltered
        // state.
        analysisViewFilterContext.DefaultFilterValues.Add(BestmixEntityViewFilter.All);
        analysisViewFilterContext.DefaultFilterValues.AddRange(listOfNutrientTypes);

        // These tokens are the dictionary keys the edit callbacks use later. They must be the same
        // tokens used to seed SelectedFilterValues below.
        NutrientViewToken = BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Nutrient);
        NutrientTypeToken = BestmixToken.UiLabel_AnalysisFilter;

        analysisViewFilterContext.SelectedFilterValues.Add(NutrientViewToken, []);
        analysisViewFilterContext.SelectedFilterValues.Add(NutrientTypeToken, []);

        analysisViewFilterContext.SelectedFilterValues[NutrientViewToken].Add(NutrientViewName);
        analysisViewFilterContext.SelectedFilterValues[NutrientTypeToken].AddRange(SelectedNutrientTypeValues.Select(x=>x.Name));

        AnalysisFilterDropdownContext = analysisViewFilterContext;
    }

    /// <summary>
    /// Persists the picked view per lot template, resyncs the dropdown selection to exactly that
    /// one name, tells the filter button of the change, and reapplies the grid filter. This depends
    /// on BuildAnalysisButtons having put a NorrorelMenuFilterButton into AnalysisButtons; First
    /// throws otherwise.
    /// </summary>
    private async Task OnNutrientViewFilterEdited(FilterArgs arg)
    {
        NutrientViewName = arg.FilterFieldName;
        var key = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsLot_AnalysisView);
        UserSettingsService.Data.SetValueForKey(key.Name, NutrientViewName);
        AnalysisFilterDropdownContext.SelectedFilterValues[NutrientViewToken].Clear();
        AnalysisFilterDropdownContext.SelectedFilterValues[NutrientViewToken].Add(NutrientViewName);
        AnalysisButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
        ApplyFilterNutrientView();
        await Task.FromResult(true);
    }

    /// <summary>
    /// Replaces the selected value kinds with the checked ones and shows or hides the product and
    /// dry matter columns. With nothing checked, both flags go false and both value column sets
    /// hide. This choice is not written to user settings here.
    /// </summary>
    public async Task OnNutrientTypeFilterEdited(IList<FilterArgs> arg)
    {
        SelectedNutrientTypeValues.Clear();
        arg.ForEach(x => SelectedNutrientTypeValues.Add(BestmixIngredientNutrientValueType.GetByName(x.FilterFieldName)));

        VisibleColumnOnProduct = SelectedNutrientTypeValues.Exists(x => x.Name == BestmixIngredientNutrientValueType.OnProduct.Name);
        VisibleColumnOnDm = SelectedNutrientTypeValues.Exists(x => x.Name == BestmixIngredientNutrientValueType.OnDM.Name);

        AnalysisFilterDropdownContext.SelectedFilterValues[NutrientTypeToken].Clear();
        AnalysisFilterDropdownContext.SelectedFilterValues[NutrientTypeToken]
            .AddRange(SelectedNutrientTypeValues.Select(x => x.Name));
        AnalysisButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
        await Task.FromResult(true);
    }

    /// <summary>
    /// CreateAnalysisFilterContext must run before the button is built, because the button takes
    /// AnalysisFilterDropdownContext. Only that one button goes into AnalysisButtons. The nutrient
    /// selection table form is created separately, with SelectNutrientSelectionTable as its
    /// selection callback.
    /// </summary>
    private async Task BuildAnalysisButtons()
    {
        var buttons = new NorrorelMenuItemCollection();
        CreateAnalysisFilterContext();

        var analysisFilterButton = new NorrorelMenuFilterButton(AnalysisFilterDropdownContext);
        analysisFilterButton.Filtercontext.FilterEdited();
        buttons.Add(analysisFilterButton);


        // Holds the list of tables the template allows, which is passed to the form helper.
        var nutrientSelectionTableFormContext = NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables(LotTemplate);
        NutrientSelectionTableFormContext = await NutrientSelectionTableHelper.CreateNutrientSelectionTableFormContext(this, nutrientSelectionTableFormContext, SelectNutrientSelectionTable);

        AnalysisButtons = buttons;
    }

    /// <summary>
    /// User sorting is cleared so the new table's sequence decides the row order. The choice is
    /// stored per template (its Id, or null when none is chosen) before the sequencer is rebuilt.
    /// </summary>
    private async Task SelectNutrientSelectionTable(ListNutrientSelectionTable? nutrientSelectionTable)
    {
        NutrientSelectionTable = nutrientSelectionTable;
        AnalysisContext?.ClearUserSorting?.Invoke();

        var userSettingKey = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsLot_NutrientSelectionTable);
        UserSettingsService.Data.SetValueForKey(userSettingKey.Name, NutrientSelectionTable?.Id.ToString());

        await ApplyNutrientSelectionTable();
    }

    /// <summary>
    /// Builds the row ordering: every sequenced nutrient when no table is chosen, otherwise the
    /// chosen table's sequence for a null animal type. The table is loaded in full from the API,
    /// because the list object carries only its Id here.
    /// </summary>
    public async Task ApplyNutrientSelectionTable()
    {
        List<int>? sequence;
        if (NutrientSelectionTable == null)
        {
            sequence = await NutrientSelectionTableHelper.GetAllSequencedNutrientIds();
        }
        else
        {
            var nutrientSelectionTable = await ApiClient.Get<NutrientSelectionTable>(NutrientSelectionTable.Id);
            // The sequence is null when the table has no selection values.
            sequence = nutrientSelectionTable.NutrientSelectionValues?.GetNutrientSequenceForAnimalType(null);
        }
        // Rows are ordered by matching their NutrientId against this sequence. The grid reads the
        // sequencer through DynamicSequencer, so replacing it takes effect there.
        AnalysisContextSequencer = new NorrorelSequencer<OverlayAnalysisValue, int>(x=>x.NutrientId, sequence);
    }

    /// <summary>
    /// Builds the rows only once, while OverlayValues is null, then copies values into them on
    /// every call. Each row has two slots per side: index 0 holds the product or ingredient
    /// analysis (first overlay entry) and is always read-only, and index 1 holds the lot's analysis
    /// (last overlay entry).
    /// </summary>
    public void CreateAndSetAnalysisValueCollection()
    {
        if (OverlayValues == null)
        {
            OverlayValues = [];

            //Fill OverlayValues
            var analysis = new AnalysisValueCollection(Entity.Analysis.Where(a => !a.Nutrient.BlockedBySecurity));
            // Nutrients already present in the entity's analysis. It is used to pad the list with
            // the missing ones without duplicates.
            var validNutrientIds = new HashSet<int>(Entity.Analysis.Where(a => !a.Nutrient.BlockedBySecurity).Select(x => x.NutrientId));

            var unitSystemId = Wds.UnitSystemId!.Value;
            foreach (var nutrient in NutrientList.Where(n => !n.BlockedBySecurity).ToList())
            {
                // HashSet.Add returns false for an Id already present, so only nutrients missing
                // from the analysis get an empty value. For example, analysis {5, 2} and unblocked
                // list {2, 3, 5} add only 3. After ordering, the rows are 2, 3, 5.
                if (!validNutrientIds.Add(nutrient.Id)) continue;

                analysis.Add(new AnalysisValue
                {
                    NutrientId = nutrient.Id,
                });
            }

            OrderByNutrient(analysis);

            OverlayValues.AddRange(analysis.Select(x =>
            {
                // A nutrient with no tolerance entry gets a null Tolerance, and the tolerance
                // columns and colouring then skip it.
                var tolerance = Entity.ToleranceValues.FirstOrDefault(tv => tv.NutrientId == x.NutrientId);
                var row = new OverlayAnalysisValue
                {
                    NutrientId = x.NutrientId,
                    UnitSystemId = unitSystemId,
                    Tolerance = tolerance
                };
                // Two display values per side, one for slot 0 (product) and one for slot 1 (lot).
                // Later code indexes exactly these two slots.
                for (var i = 0; i < 2; i++)
                {
                    row.DisplayValuesOnProduct.Add(new AnalysisDisplayValue());
                    row.DisplayValuesOnDryMatter.Add(new AnalysisDisplayValue());
                }
                return row;
            }));
        }        

        // Set product data
        var analysisOverlay = Entity.OverlayAnalysisValues.First().Analysis.ToDictionary(x => x.NutrientId);
        foreach (var overlayValue in OverlayValues)
        {
            AnalysisValue? target;
            // Flags the entity's own value read-only. A nutrient missing from the first overlay
            // gets an empty read-only value instead.
            if (analysisOverlay.ContainsKey(overlayValue.NutrientId))
            {
                target = analysisOverlay[overlayValue.NutrientId];
                target.IsReadOnlyFE = true;
            }
            else
            {
                target = new AnalysisValue { DisplayValueOnProduct = new AnalysisDisplayValue(), IsReadOnlyFE = true, };
            }
            // product
            overlayValue.DisplayValuesOnProduct[0].Value = target.DisplayValueOnProduct.Value;
            overlayValue.DisplayValuesOnProduct[0].ActualPersistedValue = target.DisplayValueOnProduct.ActualPersistedValue;
            overlayValue.DisplayValuesOnProduct[0].IsActuallyPersistedInDatabase= target.DisplayValueOnProduct.IsActuallyPersistedInDatabase;
            overlayValue.DisplayValuesOnProduct[0].OverlayMode = target.DisplayValueOnProduct.OverlayMode;
            overlayValue.DisplayValuesOnProduct[0].IsOnDryMatterValue = target.DisplayValueOnProduct.IsOnDryMatterValue;
            overlayValue.DisplayValuesOnProduct[0].IsReadonly = true;

            // dm
            overlayValue.DisplayValuesOnDryMatter[0].Value = target.DisplayValueOnDryMatter.Value;
            overlayValue.DisplayValuesOnDryMatter[0].ActualPersistedValue = target.DisplayValueOnDryMatter.ActualPersistedValue;
            overlayValue.DisplayValuesOnDryMatter[0].IsActuallyPersistedInDatabase = target.DisplayValueOnDryMatter.IsActuallyPersistedInDatabase;
            overlayValue.DisplayValuesOnDryMatter[0].OverlayMode = target.DisplayValueOnDryMatter.OverlayMode;
            overlayValue.DisplayValuesOnDryMatter[0].IsOnDryMatterValue = target.DisplayValueOnDryMatter.IsOnDryMatterValue;
            overlayValue.DisplayValuesOnDryMatter[0].IsReadonly = true;

            // Raises a change on the row so bound cells re-read the copied values.
            overlayValue.NotifyOfPropertyChange(nameof(CreateAndSetAnalysisValueCollection));
        }

        // Set lot data
        var lastAnalysis = Entity.OverlayAnalysisValues.Last().Analysis.ToDictionary(x => x.NutrientId);

        foreach (var overlayValue in OverlayValues)
        {
            // && binds tighter than ||, so sums are always read-only and ratios only when they
            // have no expression.
            var isNutrientReadonly = overlayValue.Nutrient!.IsSum || overlayValue.Nutrient.IsRatio && !overlayValue.Nutrient.HasExpression;
            AnalysisValue? target;
            if (lastAnalysis.ContainsKey(overlayValue.NutrientId))
            {
                target = lastAnalysis[overlayValue.NutrientId];
                target.IsReadOnlyFE = isNutrientReadonly;
            }
            else
            {
                // A nutrient missing from the lot analysis gets an empty value whose origin is the
                // Bestmix name, so the Source column still has text.
                target = new AnalysisValue { DisplayValueOnProduct = new AnalysisDisplayValue(), IsReadOnlyFE = isNutrientReadonly, AnalysisOriginName = BestmixAnalysisOrigin.Bestmix.Name };
            }
            // product
            overlayValue.DisplayValuesOnProduct[1].Value = target.DisplayValueOnProduct.Value;
            overlayValue.DisplayValuesOnProduct[1].AnalysisOriginName = target.AnalysisOriginName;  // used for source field
            overlayValue.DisplayValuesOnProduct[1].ActualPersistedValue = target.DisplayValueOnProduct.ActualPersistedValue;
            overlayValue.DisplayValuesOnProduct[1].IsActuallyPersistedInDatabase= target.DisplayValueOnProduct.IsActuallyPersistedInDatabase;
            overlayValue.DisplayValuesOnProduct[1].OverlayMode = target.DisplayValueOnProduct.OverlayMode;
            overlayValue.DisplayValuesOnProduct[1].IsOnDryMatterValue = target.DisplayValueOnProduct.IsOnDryMatterValue;
            overlayValue.DisplayValuesOnProduct[1].IsReadonly = target.IsReadOnlyFE;

            // dm
            overlayValue.DisplayValuesOnDryMatter[1].Value = target.DisplayValueOnDryMatter.Value;
            overlayValue.DisplayValuesOnDryMatter[1].AnalysisOriginName = target.AnalysisOriginName;  // used for source field
            overlayValue.DisplayValuesOnDryMatter[1].ActualPersistedValue = target.DisplayValueOnDryMatter.ActualPersistedValue;
            overlayValue.DisplayValuesOnDryMatter[1].IsActuallyPersistedInDatabase = target.DisplayValueOnDryMatter.IsActuallyPersistedInDatabase;
            overlayValue.DisplayValuesOnDryMatter[1].OverlayMode = target.DisplayValueOnDryMatter.OverlayMode;
            overlayValue.DisplayValuesOnDryMatter[1].IsOnDryMatterValue = target.DisplayValueOnDryMatter.IsOnDryMatterValue;
            overlayValue.DisplayValuesOnDryMatter[1].IsReadonly = target.IsReadOnlyFE;

            overlayValue.NotifyOfPropertyChange(nameof(CreateAndSetAnalysisValueCollection));
        }
    }

    /// <summary>
    /// Set in CreateAndSetAnalysisContext and cleared in OnBeforeEntityClose. OnAfterEntityOpen
    /// checks it.
    /// </summary>
    private bool _isInitialized;
    private IList<ListNutrient>? _nutrientList;
    private NorrorelFilter<OverlayAnalysisValue>? _folderFilter;
    private NorrorelFilter<OverlayAnalysisValue>? _nutrientViewFilter;
    private WorkingDataSet? _wds;

    /// <summary>
    /// Sorts the collection in place by ascending NutrientId by clearing it and re-adding the
    /// sorted copy. A null collection is left alone.
    /// </summary>
    private void OrderByNutrient(AnalysisValueCollection? coll)
    {
        if (coll == null) return;
        var cachedAnalysisValues = coll.OrderBy(x => x.NutrientId).ToList();
        coll.Clear();
        coll.AddRange(cachedAnalysisValues);
    }

    /// <summary>
    /// Builds the grid column by column. The fields added before the bands go into an unnamed fixed
    /// band, followed by the product/ingredient band, the lot band and the optional tolerance
    /// bands. The flag is set first, which marks the set-up chain as done.
    /// </summary>
    private void CreateAndSetAnalysisContext()
    {
        _isInitialized = true;
        var ctx = new NorrorelGridContext<OverlayAnalysisValue>
        {
            EnableCustomRowColoring = true
        };

        ctx.AddSubEntityOverviewFields(anaValue => anaValue.Nutrient, domainTypeOverride: null);

        ctx.AddFieldLabel(BestmixToken.Field_Unit, x => x.NutrientDisplayFormatter.WeightBaseUnit.DescriptionOrNoDescription);

        // The debug column with the number of decimals appears only in internal scope.
        if (NorrorelApplication.CurrentApplication.IsInternalScope)
        {
            ctx.AddFieldNumericInt(NorrorelTranslateToken.Field_Debug, x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals, true);
        }

        // Source always shows the origin of the lot slot (index 1).
        ctx.AddFieldLabel(BestmixToken.Field_Source, x => x.DisplayValuesOnProduct[1].AnalysisOrigin.DisplayValue);

        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        // Assigns only the fields added so far (nutrient fields, unit, debug, source) to the
        // unnamed band.
        ctx.GridFields.ForEach(x => x.Band = emptyBand);
        ctx.GridBands.Add(emptyBand);

        // Titled Ingredient or Product by entity kind. An entity that is neither gets a null
        // token.
        var productBand = new NorrorelGridBand(Entity.IsIngredient ? BestmixToken.Field_Ingredient : Entity.IsProduct ? BestmixToken.Field_Product : null) { AllowMoving = false };
        ctx.GridBands.Add(productBand);

        var lotBand = new NorrorelGridBand(BestmixToken.Field_Lot) { AllowMoving = false };
        ctx.GridBands.Add(lotBand);

        // Adds one pair of value columns per overlay entry. Entry 0 goes to the product band and
        // every later entry to the lot band.
        for (var i = 0; i < Entity.OverlayAnalysisValues.Count; i++)
        {
            var band = i==0 ? productBand : lotBand;
            // A copy of the loop index, so each column's lambdas keep their own slot instead of
            // the final value of i.
            var j = i;
            // Edits on this column go to ValuesEdited as on-product values. Overlay and tolerance
            // decoration applies only to slot 1, and each cell's read-only state follows that
            // slot's IsReadonly.
            ctx.AddFieldNumeric(BestmixToken.Field_ValueOnProduct, x => x.DisplayValuesOnProduct[j].Value, i == 1, x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals, async x => { await ValuesEdited(x, BestmixAnalysisBase.OnProduct); })
                .WithDecorator(ctx => ValueDecorating(ctx.CurrentRow.DisplayValuesOnProduct[j], ctx.CurrentRow, false, j == 1), GetBoundsFieldsForValueDecorating(j))
                .WithDynamicIsReadonly<OverlayAnalysisValue>(x => x.DisplayValuesOnProduct[j].IsReadonly)
                .WithDynamicIsVisible(() => VisibleColumnOnProduct)
                .WithAutomationId(band.Token?.TokenDefaultValue + ".DisplayValuesOnProduct")
                .WithBand(band);

            ctx.AddFieldNumeric(BestmixToken.Field_ValueOnDryMatter, x => x.DisplayValuesOnDryMatter[j].Value, i == 1, x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals, async x => { await ValuesEdited(x, BestmixAnalysisBase.OnDryMatter); })
                .WithDecorator(ctx => ValueDecorating(ctx.CurrentRow.DisplayValuesOnDryMatter[j], ctx.CurrentRow, true, j == 1), GetBoundsFieldsForValueDecorating(j))
                .WithDynamicIsReadonly<OverlayAnalysisValue>(x=>x.DisplayValuesOnDryMatter[j].IsReadonly)
                .WithDynamicIsVisible(() => VisibleColumnOnDm)
                .WithAutomationId(band.Token?.TokenDefaultValue + ".DisplayValuesOnDryMatter")
                .WithBand(band);
        }

        var templateSettings = TemplateSettingsHelper.GetAnalysisGridSettings<LotAnalysisGridFieldKey>(LotTemplate.TemplateSettings.AnalysisSettings, TemplateSettingsHelper.AnalysisGridType.Total);
        IncludeToleranceBands(ctx, templateSettings);

        // Lambdas make the grid read the current properties each time, so a later OverlayValues or
        // sequencer is used without rebuilding the context.
        ctx.DynamicItems = () => OverlayValues;
        ctx.DynamicSequencer = () => AnalysisContextSequencer;
        ctx.ShowAutoFilterRow = true;
        ctx.HideEntitiesBlockedBySecurity = true;
        // The grid layout is stored under an overview-grid key for AnalysisValue, scoped to the
        // lot template.
        ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(GetOrCreateUserTemplateKey(NorrorelUserSettingKey.GetOrCreateKeyForOverviewGrid<AnalysisValue>(null)));
        ctx.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineCurrentEmptyStateCallback, EEmptyStatesViewSize.Regular));

        AnalysisContext = ctx;
    }

    /// <summary>
    /// Maps each edited row's NutrientId to its new cell value. ToDictionary throws if two edits
    /// share a NutrientId. The server then sets the values for the given side and recalculates the
    /// lot overlay analysis before the rows are refreshed and the parent is told.
    /// </summary>
    private async Task ValuesEdited(List<RowCellValue> listRowCell, BestmixAnalysisBase onAnalysis)
    {
        var values = listRowCell.ToDictionary(x => ((OverlayAnalysisValue)x.CurrentRow).NutrientId, x => (double?)x.CellValue);

        var functionArgument = new FunctionArgument().WithEnum(onAnalysis)
                                           .WithJsonObject(values);
        await this.ChainFunction(ApiFunction.SetAnalysisValues, functionArgument)
            .ChainFunction(ApiFunction.CalculateLotOverlayAnalysis)
            .Execute(Entity);

        // OverlayValues already exists at this point, so only the values are copied again and the
        // rows stay.
        CreateAndSetAnalysisValueCollection();
        LotEditViewModel.OnLotAnalysisChanged();
    }

    /// <summary>
    /// Lists the row properties handed to WithDecorator along with the decorator for one slot: the
    /// persisted values and overlay modes on both sides, plus the tolerance.
    /// </summary>
    private Expression<Func<OverlayAnalysisValue, object>>[] GetBoundsFieldsForValueDecorating(int index)
    {
        return
        [
            x => x.DisplayValuesOnDryMatter[index].ActualPersistedValue, 
            x => x.DisplayValuesOnProduct[index].ActualPersistedValue,
            x => x.DisplayValuesOnDryMatter[index].OverlayMode, 
            x => x.DisplayValuesOnProduct[index].OverlayMode,
            x=>x.Tolerance
        ];
    }

    /// <summary>
    /// Adds tolerance bands only when at least one tolerance setting is available. Each available
    /// key adds a product column and a dry matter column, whose visibility follows the matching
    /// flag. Find(...)! assumes each of the four keys is present in the settings; a missing key
    /// gives null and this code throws.
    /// </summary>
    private void IncludeToleranceBands(NorrorelGridContext<OverlayAnalysisValue> analysisContext, List<NorrorelGridTemplateSetting> templateSettings)
    {
        if (templateSettings.Any(x => x.IsAvailable))
        {
            var toleranceBandProduct = new NorrorelGridBand(BestmixToken.UiLabel_TolerancesOnProduct) { AllowMoving = false};
            toleranceBandProduct.WithDynamicIsVisible(()=>VisibleColumnOnProduct);
            analysisContext.GridBands.Add(toleranceBandProduct);
            var toleranceBandDM = new NorrorelGridBand(BestmixToken.UiLabel_TolerancesOnDM) { AllowMoving = false };
            toleranceBandDM.WithDynamicIsVisible(() => VisibleColumnOnDm);
            analysisContext.GridBands.Add(toleranceBandDM);
            if (templateSettings.Find(x => x.FieldKeyName == LotAnalysisGridFieldKey.MinWarning.Name)!.IsAvailable)
            {
                analysisContext.AddFieldNumeric(LotAnalysisGridFieldKey.MinWarning.TranslateToken, x => x.Tolerance!.DisplayMinWarningProduct,  false, x => x.Tolerance!.MinWarningProductDecimals)
                    .WithBand(toleranceBandProduct)
                    .WithDynamicIsVisible(() => VisibleColumnOnProduct);
                analysisContext.AddFieldNumeric(LotAnalysisGridFieldKey.MinWarning.TranslateToken, x => x.Tolerance!.DisplayMinWarningDM, false, x => x.Tolerance!.MinWarningDMDecimals)
                    .WithBand(toleranceBandDM)
                    .WithDynamicIsVisible(() => VisibleColumnOnDm);
            }
            if (templateSettings.Find(x => x.FieldKeyName == LotAnalysisGridFieldKey.MaxWarning.Name)!.IsAvailable)
            {
                analysisContext.AddFieldNumeric(LotAnalysisGridFieldKey.MaxWarning.TranslateToken, x => x.Tolerance!.DisplayMaxWarningProduct,  false, x => x.Tolerance!.MaxWarningProductDecimals)
                    .WithBand(toleranceBandProduct)
                    .WithDynamicIsVisible(() => VisibleColumnOnProduct);
                analysisContext.AddFieldNumeric(LotAnalysisGridFieldKey.MaxWarning.TranslateToken, x => x.Tolerance!.DisplayMaxWarningDM,  false, x => x.Tolerance!.MaxWarningDMDecimals)
                    .WithBand(toleranceBandDM)
                    .WithDynamicIsVisible(() => VisibleColumnOnDm);
            }
            if (templateSettings.Find(x => x.FieldKeyName == LotAnalysisGridFieldKey.MinError.Name)!.IsAvailable)
            {
                analysisContext.AddFieldNumeric(LotAnalysisGridFieldKey.MinError.TranslateToken, x => x.Tolerance!.DisplayMinErrorProduct,  false, x => x.Tolerance!.MinErrorProductDecimals)
                    .WithBand(toleranceBandProduct)
                    .WithDynamicIsVisible(() => VisibleColumnOnProduct);
                analysisContext.AddFieldNumeric(LotAnalysisGridFieldKey.MinError.TranslateToken, x => x.Tolerance!.DisplayMinErrorDM,  false, x => x.Tolerance!.MinErrorDMDecimals)
                    .WithBand(toleranceBandDM)
                    .WithDynamicIsVisible(() => VisibleColumnOnDm);
            }
            if (templateSettings.Find(x => x.FieldKeyName == LotAnalysisGridFieldKey.MaxError.Name)!.IsAvailable)
            {
                analysisContext.AddFieldNumeric(LotAnalysisGridFieldKey.MaxError.TranslateToken, x => x.Tolerance!.DisplayMaxErrorProduct, false, x => x.Tolerance!.MaxErrorProductDecimals)
                    .WithBand(toleranceBandProduct)
                    .WithDynamicIsVisible(() => VisibleColumnOnProduct);
                analysisContext.AddFieldNumeric(LotAnalysisGridFieldKey.MaxError.TranslateToken, x => x.Tolerance!.DisplayMaxErrorDM, false, x => x.Tolerance!.MaxErrorDMDecimals)
                    .WithBand(toleranceBandDM)
                    .WithDynamicIsVisible(() => VisibleColumnOnDm);
            }
        }
    }

    /// <summary>
    /// Reattaches each row's tolerance from the entity after a refresh. It requires OverlayValues
    /// to be built, and a nutrient without an entry gets null.
    /// </summary>
    public void UpdateTolerance()
    {
        for (var i = 0; i < OverlayValues.Count; i++)
        {
            var tol = Entity.ToleranceValues.FirstOrDefault(x => x.NutrientId == OverlayValues[i].NutrientId);
            OverlayValues[i].Tolerance = tol ?? null;
        }        
    }

    /// <summary>
    /// Leaves the state alone while the manager holds it. Any active narrowing (grid filters, a
    /// view other than "All", or a chosen nutrient selection table) shows "no results". Otherwise
    /// the grid is shown as plainly empty.
    /// </summary>
    public void DetermineCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive) // grid context
    {
        if (ctx.EmptyStatesManager.HoldCurrentState)
            return;
        
        if (gridFiltersActive || NutrientViewName != BestmixEntityViewFilter.All.Name || NutrientSelectionTable != null)
        {
            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
            return;
        }

        ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
    }

    /// <summary>
    /// Only lot cells (decorateOverlay) are decorated, and product cells get an empty decoration.
    /// An Overlay flag gives yellow, otherwise Inherited gives orange. The row colours are reset on
    /// each call, then set from the tolerance checks of the lot slot's persisted values on both
    /// sides.
    /// </summary>
    private NorrorelGridCellDecoration ValueDecorating(AnalysisDisplayValue dv, OverlayAnalysisValue row, bool isOnDM, bool decorateOverlay)
    {
        var result = new NorrorelGridCellDecoration();

        if (decorateOverlay)
        {

            // yellow or branded
            if (dv.OverlayMode.HasFlag(AnalysisOverlayMode.Overlay))
            {
                result.BackgroundColor = BestmixColor.GridCellColorYellow;
            }
            else if (dv.OverlayMode.HasFlag(AnalysisOverlayMode.Inherited))
            {
                result.BackgroundColor = BestmixColor.Orange;
            }

            row.RowColor = null;
            row.AlternateRowColor = null;

            // tolerance
            if (row.Tolerance != null)
            {
                // An error on either side makes the row red and leaves the cell background as set
                // above. A warning on either side makes the row orange and turns the cell
                // yellow-warning, replacing any overlay colour.
                if (row.Tolerance.IsOutsideErrorToleranceDM(row.DisplayValuesOnDryMatter[1].ActualPersistedValue) || row.Tolerance.IsOutsideErrorToleranceProduct(row.DisplayValuesOnProduct[1].ActualPersistedValue))
                {
                    row.RowColor = BestmixColor.GridCellColorDarkRed;
                    row.AlternateRowColor = BestmixColor.GridCellColorLightRed;
                }
                else if (row.Tolerance.IsOutsideWarningToleranceDM(row.DisplayValuesOnDryMatter[1].ActualPersistedValue) || row.Tolerance.IsOutsideWarningToleranceProduct(row.DisplayValuesOnProduct[1].ActualPersistedValue))
                {
                    result.BackgroundColor = BestmixColor.GridCellColorYellowWarning;
                    row.RowColor = BestmixColor.GridCellColorDarkOrange;
                    row.AlternateRowColor = BestmixColor.GridCellColorLightOrange;
                }

                // Icons use only this cell's own side. A row that is red because of its dry matter
                // value may show no icon in its product cell.
                if (isOnDM)
                {
                    SetIconsForResult(result, row.Tolerance.IsOutsideWarningToleranceDM(dv.ActualPersistedValue), row.Tolerance.IsOutsideErrorToleranceDM(dv.ActualPersistedValue));
                }
                else
                {
                    SetIconsForResult(result, row.Tolerance.IsOutsideWarningToleranceProduct(dv.ActualPersistedValue), row.Tolerance.IsOutsideErrorToleranceProduct(dv.ActualPersistedValue));
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Adds at most one icon: an error takes precedence and returns before the warning check.
    /// </summary>
    private void SetIconsForResult(NorrorelGridCellDecoration result, bool Warning, bool Error)
    {
        if (Error)
        {
            result.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.UiLabel_ToleranceRangeError));
            return;
        }
        if (Warning)
        {
            result.Icons.Add(new NorrorelGridIcon(NorrorelImage.Warning, BestmixToken.UiLabel_ToleranceRangeWarning));
        }
    }
}
