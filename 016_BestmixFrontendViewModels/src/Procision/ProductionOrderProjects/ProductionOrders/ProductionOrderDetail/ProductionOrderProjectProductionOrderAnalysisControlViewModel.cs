/*
 * Drives the analysis tab of a production order detail: it holds one order's analysis rows, shows
 * them in a grid, orders the rows by a nutrient sequence and forwards constraint edits to the
 * controller. OnInitialized reads the saved filter settings, the possible nutrient selection
 * tables and the mandatory flag, then builds the grid context; it has to run before
 * InitializeAnalysis, because every later step uses AnalysisContext. InitializeAnalysis takes the
 * order, product and rows. When the order instance changes it rebuilds the value types, the filter
 * dropdown and the fixed grid filter. A table chosen in the form goes to the controller first and
 * comes back through OnAfterNutrientSelectionTableSelected, which applies it at once or, when the
 * tab is inactive, defers it to OnActivated.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using CalveTix.ApiClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Linq.Expressions;
using Bestmix.Domain.Dtos.Calvaria.Rows;
using Attr = Bestmix.Domain.NorrorelEnums.GridFieldKeys;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.ProductionOrders.ProductionOrderDetail;

public class ProductionOrderProjectProductionOrderAnalysisControlViewModel : ViewModelBase, IProductionOrderProjectProductionOrderAnalysisControlViewModel, IHasNutrientSelectionTable
{
    /// <summary>
    /// Supplies the nutrient selection tables, the sequences and the mandatory flag, and receives
    /// the table choices and constraint edits.
    /// </summary>
    private readonly IProductionOrderProjectProductionOrdersController _controller;
    /// <summary>
    /// Nutrient id that both fixed filters in ApplyAnalysisFilters let through, so this row stays
    /// visible under every view and type selection.
    /// </summary>
    private readonly int _dryMatterId;
    /// <summary>
    /// Key of the grid layout settings, fetched or created when the grid context is built.
    /// </summary>
    private readonly NorrorelUserSettingKey _analysisGridSettingKey;
    /// <summary>
    /// Key under which the chosen nutrient view name is saved.
    /// </summary>
    private readonly NorrorelUserSettingKey _analysisViewFilterSettingKey;
    /// <summary>
    /// Key under which the checked value type names are saved as a JSON array.
    /// </summary>
    private readonly NorrorelUserSettingKey _analysisTypeFilterSettingKey;
    /// <summary>
    /// Template settings applied to the grid once, at the end of BuildAnalysisGridContext.
    /// </summary>
    private readonly List<NorrorelGridTemplateSetting> _analysisGridTemplateSettings;
    /// <summary>
    /// Set after the first load of an analysis with rows for the current production order; later
    /// loads keep the sequence already built.
    /// </summary>
    private bool _nutrientSelectionTableLoaded;
    /// <summary>
    /// Set when a table is chosen while the tab is inactive. OnActivated applies the table once and
    /// clears the flag.
    /// </summary>
    private bool _applyNutrientSelectionTableOnActivate;

    public ProductionOrderProjectProductionOrderAnalysisControlViewModel(
        IProductionOrderProjectProductionOrdersController productionOrdersController,
        int dryMatterId,
        NorrorelUserSettingKey analysisGridSettingKey,
        NorrorelUserSettingKey analysisViewFilterSettingKey,
        NorrorelUserSettingKey analysisTypeFilterSettingKey,
        List<NorrorelGridTemplateSetting> analysisGridTemplateSettings)
    {
        _controller = productionOrdersController;
        _dryMatterId = dryMatterId;

        _analysisGridSettingKey = analysisGridSettingKey;
        _analysisViewFilterSettingKey = analysisViewFilterSettingKey;
        _analysisTypeFilterSettingKey = analysisTypeFilterSettingKey;
        _analysisGridTemplateSettings = analysisGridTemplateSettings;
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Analysis;

    private bool _initialized;

    /// <summary>
    /// True after InitializeAnalysis and false after Clear. While false, grid selection changes are
    /// not recorded, and Clear does not touch Analysis.
    /// </summary>
    public bool Initialized
    {
        get => _initialized;
        private set
        {
            if (_initialized == value)
            {
                return;
            }

            _initialized = value;
            OnPropertyChanged(nameof(Initialized));
        }
    }

    private ProductionOrder _productionOrder;

    public ProductionOrder ProductionOrder
    {
        get => _productionOrder;
        // Only ChangeProductionOrder assigns this. InitializeAnalysis compares by reference, so a
        // new instance of the same order still counts as a change.
        private set
        {
            if (Equals(_productionOrder, value))
            {
                return;
            }

            _productionOrder = value;
            OnPropertyChanged(nameof(ProductionOrder));
        }
    }

    private Product _linkedProduct;

    public Product LinkedProduct
    {
        get => _linkedProduct;
        private set
        {
            if (Equals(_linkedProduct, value))
            {
                return;
            }

            _linkedProduct = value;
            OnPropertyChanged(nameof(LinkedProduct));
        }
    }
    private NorrorelMenuItemCollection _analysisButtons;

    public NorrorelMenuItemCollection AnalysisButtons
    {
        get => _analysisButtons;
        private set
        {
            if (Equals(_analysisButtons, value))
            {
                return;
            }

            _analysisButtons = value;
            OnPropertyChanged(nameof(AnalysisButtons));
        }
    }
    private ProductionOrderAnalysisRowCollection _analysis;

    /// <summary>
    /// Holds the collection object passed to InitializeAnalysis. The grid reads it through
    /// DynamicItems, so a new assignment shows up without rebuilding the grid context.
    /// </summary>
    public ProductionOrderAnalysisRowCollection Analysis
    {
        get => _analysis;
        private set
        {
            if (Equals(_analysis, value))
            {
                return;
            }

            _analysis = value;
            OnPropertyChanged(nameof(Analysis));
        }
    }
    private NorrorelGridContext<ProductionOrderAnalysisRow> _analysisContext;

    public NorrorelGridContext<ProductionOrderAnalysisRow> AnalysisContext
    {
        get => _analysisContext;
        private set
        {
            if (Equals(_analysisContext, value))
            {
                return;
            }

            _analysisContext = value;
            OnPropertyChanged(nameof(AnalysisContext));
        }
    }
    private NorrorelSequencer<ProductionOrderAnalysisRow, int> _analysisContextSequencer;

    /// <summary>
    /// Rebuilt from NutrientSequence each time a sequence is applied. The grid reads it through
    /// DynamicSequencer and orders rows by the position of their SequenceId in that list.
    /// </summary>
    public NorrorelSequencer<ProductionOrderAnalysisRow, int> AnalysisContextSequencer
    {
        get => _analysisContextSequencer;
        private set
        {
            if (Equals(_analysisContextSequencer, value))
            {
                return;
            }

            _analysisContextSequencer = value;
            OnPropertyChanged(nameof(AnalysisContextSequencer));
        }
    }

    private List<int> _nutrientSequence;

    /// <summary>
    /// Sequence ids in display order. They come either from the controller's full list or from the
    /// selected table for the product's animal type.
    /// </summary>
    public List<int> NutrientSequence
    {
        get => _nutrientSequence;
        private set
        {
            if (Equals(_nutrientSequence, value))
            {
                return;
            }

            _nutrientSequence = value;
            OnPropertyChanged(nameof(NutrientSequence));
        }
    }

    private int _selectedNutrientSequenceId;

    /// <summary>
    /// Remembers the selected row by sequence id, not by row reference, so the selection survives a
    /// reload of Analysis. Zero means no selection.
    /// </summary>
    public int SelectedNutrientSequenceId
    {
        get => _selectedNutrientSequenceId;
        private set
        {
            if (_selectedNutrientSequenceId == value)
            {
                return;
            }

            _selectedNutrientSequenceId = value;
            OnPropertyChanged(nameof(SelectedNutrientSequenceId));
        }
    }
    private NutrientSelectionTableSelectionValueCollection _possibleNutrientSelectionTables;

    public NutrientSelectionTableSelectionValueCollection PossibleNutrientSelectionTables
    {
        get => _possibleNutrientSelectionTables;
        private set
        {
            if (Equals(_possibleNutrientSelectionTables, value))
            {
                return;
            }

            _possibleNutrientSelectionTables = value;
            OnPropertyChanged(nameof(PossibleNutrientSelectionTables));
        }
    }

    private ListNutrientSelectionTable _nutrientSelectionTable;

    /// <summary>
    /// Null means no table is chosen; ApplyNutrientSelectionSequence then uses every sequenced
    /// nutrient from the controller.
    /// </summary>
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
            OnPropertyChanged(nameof(NutrientSelectionTable));
        }
    }

    private bool _mandatoryNST;

    /// <summary>
    /// Read from the controller's template in OnInitialized.
    /// </summary>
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

    private INorrorelFormContext _nutrientSelectionTableFormContext;

    public INorrorelFormContext NutrientSelectionTableFormContext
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

    private string _nutrientViewName;

    /// <summary>
    /// Name of a BestmixRecipeViewAnalysis value. It decides which rows pass the view part of the
    /// fixed filter and is saved to user settings on each change.
    /// </summary>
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

    private string _nutrientTypeName;

    /// <summary>
    /// Raw saved JSON of value type names, read once in OnInitialized. ChangeProductionOrder parses
    /// it; the type filter handler saves its own changes directly to user settings.
    /// </summary>
    public string NutrientTypeName
    {
        get => _nutrientTypeName;
        set
        {
            if (string.Equals(_nutrientTypeName, value))
            {
                return;
            }
            _nutrientTypeName = value;
            OnPropertyChanged(nameof(NutrientTypeName));
        }
    }
    private NorrorelEnum _nutrientViewToken;

    /// <summary>
    /// Dictionary key for the view selection in the filter dropdown's SelectedFilterValues, set in
    /// CreateAnalysisFilterContext.
    /// </summary>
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
            OnPropertyChanged(nameof(NutrientViewToken));
        }
    }

    private NorrorelEnum _nutrientTypeToken;

    /// <summary>
    /// Dictionary key for the value type selection in SelectedFilterValues, set in
    /// CreateAnalysisFilterContext.
    /// </summary>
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
            OnPropertyChanged(nameof(NutrientTypeToken));
        }
    }
    private NorrorelFilterDropdownContext _analysisFilterDropdownContext;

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
            OnPropertyChanged(nameof(AnalysisFilterDropdownContext));
        }
    }
    private List<BestmixFormulaNutrientValueType> _allNutrientValueTypes;

    /// <summary>
    /// Non-concentrate value types the current product can show. It is rebuilt for each production
    /// order and offered as the full choice list in the type filter.
    /// </summary>
    public List<BestmixFormulaNutrientValueType> AllNutrientValueTypes
    {
        get => _allNutrientValueTypes;
        private set
        {
            if (Equals(_allNutrientValueTypes, value))
            {
                return;
            }

            _allNutrientValueTypes = value;
            OnPropertyChanged(nameof(AllNutrientValueTypes));
        }
    }

    private List<BestmixFormulaNutrientValueType> _filterNutrientValueTypes;

    /// <summary>
    /// Value types currently checked in the filter. An empty list leaves only the dry matter row
    /// passing the type part of the filter.
    /// </summary>
    public List<BestmixFormulaNutrientValueType> FilterNutrientValueTypes
    {
        get => _filterNutrientValueTypes;
        private set
        {
            if (Equals(_filterNutrientValueTypes, value))
            {
                return;
            }

            _filterNutrientValueTypes = value;
            OnPropertyChanged(nameof(FilterNutrientValueTypes));
        }
    }

    /// <summary>
    /// The grid context is built last, after the saved view and type names have been read. The
    /// later filter and sequence steps assume that AnalysisContext is no longer null.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        var nutrientViewName = UserSettingsService.Data.GetValueForKey(_analysisViewFilterSettingKey.Name);
        // With no saved view, the default is the All view, which adds no row condition in
        // ApplyAnalysisFilters.
        NutrientViewName = nutrientViewName ?? BestmixRecipeViewAnalysis.All.Name;
        NutrientTypeName = UserSettingsService.Data.GetValueForKey(_analysisTypeFilterSettingKey.Name);
        PossibleNutrientSelectionTables = _controller.GetPossibleNutrientSelectionTables();
        MandatoryNST = _controller.GetTemplateMandatoryNST();
        AnalysisContext = BuildAnalysisGridContext();
    }

    /// <summary>
    /// Applies a table choice that arrived while the tab was inactive. The flag is cleared
    /// afterwards, so later activations do not rebuild the sequence again.
    /// </summary>
    public override Task OnActivated()
    {
        if (_applyNutrientSelectionTableOnActivate)
        {
            ApplyNutrientSelectionTable();
            _applyNutrientSelectionTableOnActivate = false;
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Rows are cleared only when initialized, because Analysis is null before the first
    /// InitializeAnalysis. Clear empties the collection object itself, which is the one the caller
    /// passed in.
    /// </summary>
    public void Clear()
    {
        if (Initialized)
        {
            Analysis.Clear();
        }

        Initialized = false;
    }

    /// <summary>
    /// Needs OnInitialized to have run. A different order instance resets
    /// _nutrientSelectionTableLoaded through ChangeProductionOrder, so the sequence is rebuilt for
    /// the new order.
    /// </summary>
    public async Task InitializeAnalysis(ProductionOrder productionOrder, Product product, ProductionOrderAnalysisRowCollection analysis)
    {
        if (!ReferenceEquals(ProductionOrder, productionOrder))
        {
            await ChangeProductionOrder(productionOrder, product);
        }
        Analysis = analysis;
        // The selection sequence is built on the first analysis load with rows for this order;
        // later loads keep the existing sequence and only make sure the selected nutrient is
        // still present.
        if (!_nutrientSelectionTableLoaded)
        {
            //Make a new sequence/check for new objects
            ApplyNutrientSelectionTable();
            // With an empty analysis the flag stays false. Example: a first load with 0 rows only
            // clears the user sorting; a second load with 20 rows then builds the sequence and
            // sets the flag to true.
            _nutrientSelectionTableLoaded = Analysis is { Count: > 0 };
        }
        else
        {
            // Sets the selection to the first id in NutrientSequence that has a row in the new
            // analysis, or to 0 when no id has one.
            EnsureSelectedItem();
        }

        Initialized = true;
    }

    /// <summary>
    /// Resets the sequence flag and rebuilds the value types before the filter dropdown and the
    /// fixed filter, because both read AllNutrientValueTypes and FilterNutrientValueTypes.
    /// </summary>
    private async Task ChangeProductionOrder(ProductionOrder productionOrder, Product product)
    {
        ProductionOrder = productionOrder;
        LinkedProduct = product;
        _nutrientSelectionTableLoaded = false;
        AllNutrientValueTypes = FormulaNutrientConstraintHelper.GetAllNonConcentrate(true);
        // The OnRef type is dropped when the product's reference nutrient or value is invalid, and
        // the OnVolume type when the product has no density.
        if (product.HasInvalidReferenceNutrientAndValue)
        {
            AllNutrientValueTypes.Remove(BestmixFormulaNutrientValueType.OnRef);
        }

        if (product.Density == null)
        {
            AllNutrientValueTypes.Remove(BestmixFormulaNutrientValueType.OnVolume);
        }

        // Blank saved text means every allowed type is checked. Otherwise each saved name is
        // mapped back with GetByName; for example, a saved array of two names gives a list of two
        // value types.
        FilterNutrientValueTypes = string.IsNullOrWhiteSpace(NutrientTypeName)
            ? AllNutrientValueTypes
            : NutrientTypeName.FromJson<List<string>>().Select(BestmixFormulaNutrientValueType.GetByName).ToList();

        await BuildAnalysisFormContexts();
        ApplyAnalysisFilters();
    }

    /// <summary>
    /// Each read calls the permission check again. The grid columns read these only once, when the
    /// grid context is built in OnInitialized.
    /// </summary>
    private bool HasFunctionManageNutrientConstraints => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderFunction_ManageNutrientConstraints, false);
    private bool HasFunctionManageLowerAndUpperLimits => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderFunction_ManageLowerAndUpperLimits, false);

    /// <summary>
    /// Creates the nutrient selection table form with NotifyChangedNutrientSelectionTable as its
    /// change callback. It then wraps a new filter dropdown in a menu filter button, which becomes
    /// the only entry of AnalysisButtons.
    /// </summary>
    private async Task BuildAnalysisFormContexts()
    {
        NutrientSelectionTableFormContext = await NutrientSelectionTableHelper.CreateNutrientSelectionTableFormContext(
            this,
            PossibleNutrientSelectionTables,
            NotifyChangedNutrientSelectionTable);

        AnalysisFilterDropdownContext = CreateAnalysisFilterContext();
        var analysisFilterButton = new NorrorelMenuFilterButton(AnalysisFilterDropdownContext);
        // Called once after construction, in the same way both filter handlers call it after each
        // edit.
        analysisFilterButton.Filtercontext.FilterEdited();
        AnalysisButtons = new NorrorelMenuItemCollection
        {
            analysisFilterButton
        };
    }

    /// <summary>
    /// Compares ids with null propagation: going from null to null does nothing, while null to a
    /// table or one table to another calls the controller. NutrientSelectionTable itself is
    /// assigned only in OnAfterNutrientSelectionTableSelected.
    /// </summary>
    private async Task NotifyChangedNutrientSelectionTable(ListNutrientSelectionTable nutrientSelectionTable)
    {
        // Invokes the controller when its item has changed (and not when the tab is changing on the first load)
        if (NutrientSelectionTable?.Id != nutrientSelectionTable?.Id)
        {
            await _controller.OnNutrientSelectionTableSelected(nutrientSelectionTable);
        }
    }

    /// <summary>
    /// User sorting is cleared so the sequencer order shows. With no rows, or with Analysis still
    /// null, nothing further runs and the old sequence stays.
    /// </summary>
    private void ApplyNutrientSelectionTable()
    {
        AnalysisContext.ClearUserSorting?.Invoke();
        if (Analysis is { Count: > 0 })
        {
            ApplyNutrientSelectionSequence(LinkedProduct.AnimalTypeId);
        }
    }

    /// <summary>
    /// Rebuilds NutrientSequence and the sequencer, then keeps or replaces the selection and pushes
    /// it to the grid. The ids of rows that have a constraint are passed on to the table's sequence
    /// lookup.
    /// </summary>
    private void ApplyNutrientSelectionSequence(int animalTypeId)
    {
        // Get the rows with constraints
        var nutrientsWithConstraintsSequence = GetNutrientsWithConstraintsSequence(Analysis);

        if (NutrientSelectionTable == null)
        {
            NutrientSequence = _controller.GetAllSequencedNutrientSequenceIds();
        }
        else
        {
            // Get the actual selected NST
            var selectedNst = _controller.GetNutrientSelectionTable(NutrientSelectionTable.Id);
            NutrientSequence = selectedNst.NutrientSelectionValues.GetNutrientSequenceForAnimalTypeWithType(animalTypeId, nutrientsWithConstraintsSequence);
        }

        AnalysisContextSequencer = new NorrorelSequencer<ProductionOrderAnalysisRow, int>(x => x.SequenceId, NutrientSequence);

        // A selection is kept only if its id is still in the new sequence. Otherwise the first
        // sequenced id that has a row is chosen.
        if (SelectedNutrientSequenceId == 0 || !NutrientSequence.Contains(SelectedNutrientSequenceId))
        {
            EnsureSelectedItem();
        }

        ReselectSelectedItem();
    }

    /// <summary>
    /// Walks NutrientSequence in order and picks the first id that has a row. Example: sequence
    /// [12, 5, 30] with rows for 5 and 30 gives 5; with no matches FirstOrDefault gives 0.
    /// </summary>
    private void EnsureSelectedItem()
    {
        SelectedNutrientSequenceId = NutrientSequence.FirstOrDefault(sequenceId => Analysis.Any(x => x.SequenceId == sequenceId));
    }

    /// <summary>
    /// With id 0 the grid selection is left as it is. An id with no row sets SelectedItem to null.
    /// </summary>
    private void ReselectSelectedItem()
    {
        if (SelectedNutrientSequenceId != 0)
        {
            AnalysisContext.SelectedItem = Analysis.FirstOrDefault(x => x.SequenceId == SelectedNutrientSequenceId);
        }
    }

    /// <summary>
    /// Sequence ids of rows that have a constraint, in the order of the rows in the collection.
    /// </summary>
    private static List<int> GetNutrientsWithConstraintsSequence(ProductionOrderAnalysisRowCollection analysis)
    {
        return analysis.Where(x => x.HasConstraint).Select(x => x.SequenceId).ToList();
    }

    /// <summary>
    /// Builds two filter groups: the nutrient view group with OnNutrientViewFilterEdited and the
    /// value type group with OnNutrientTypeFilterFieldsEdited. The defaults are the All view and
    /// every allowed type. The selected values are stored by name under the two tokens kept in
    /// NutrientViewToken and NutrientTypeToken.
    /// </summary>
    private NorrorelFilterDropdownContext CreateAnalysisFilterContext()
    {
        var filterContext = new NorrorelFilterDropdownContext();
        filterContext.AddEnumFilterCheckFieldsOr(
            BestmixRecipeViewAnalysis.GetAll(),
            BestmixRecipeViewAnalysis.GetByName(NutrientViewName),
            BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Nutrient),
            OnNutrientViewFilterEdited);

        filterContext.AddEnumFilterCheckFieldsAnd(
            AllNutrientValueTypes,
            new HashSet<BestmixFormulaNutrientValueType>(FilterNutrientValueTypes),
            BestmixToken.UiLabel_AnalysisFilter,
            OnNutrientTypeFilterFieldsEdited);
        filterContext.DefaultFilterValues.Add(BestmixRecipeViewAnalysis.All);
        filterContext.DefaultFilterValues.AddRange(AllNutrientValueTypes);

        // These tokens are kept so both handlers can look up their own entry in
        // SelectedFilterValues later.
        NutrientViewToken = BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Nutrient);
        NutrientTypeToken = BestmixToken.UiLabel_AnalysisFilter;
        filterContext.SelectedFilterValues.Add(NutrientViewToken, new HashSet<string>());
        filterContext.SelectedFilterValues.Add(NutrientTypeToken, new HashSet<string>());
        filterContext.SelectedFilterValues[NutrientViewToken].Add(NutrientViewName);
        filterContext.SelectedFilterValues[NutrientTypeToken].AddRange(FilterNutrientValueTypes.Select(x => x.Name));
        return filterContext;
    }

    /// <summary>
    /// Saves the chosen view, replaces the single view name in the dropdown selection, refreshes
    /// the filter button and reapplies the fixed grid filter.
    /// </summary>
    private Task OnNutrientViewFilterEdited(FilterArgs arg)
    {
        NutrientViewName = arg.FilterFieldName;
        UserSettingsService.Data.SetValueForKey(_analysisViewFilterSettingKey.Name, NutrientViewName);

        // Keep selection in filters
        AnalysisFilterDropdownContext.SelectedFilterValues[NutrientViewToken].Clear();
        AnalysisFilterDropdownContext.SelectedFilterValues[NutrientViewToken].Add(NutrientViewName);
        AnalysisButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
        ApplyAnalysisFilters();
        return Task.CompletedTask;
    }

    /// <summary>
    /// An empty selection gives an empty list, not null. With an empty list, ApplyAnalysisFilters
    /// lets only the dry matter row pass the type part of the filter.
    /// </summary>
    private Task OnNutrientTypeFilterFieldsEdited(IList<FilterArgs> arg)
    {
        FilterNutrientValueTypes = arg.Any()
            ? arg.Select(f => BestmixFormulaNutrientValueType.GetByName(f.FilterFieldName)).ToList()
            : new List<BestmixFormulaNutrientValueType>();
        // Saves the checked names as JSON under the type filter key; OnInitialized reads them back
        // on the next start.
        UserSettingsService.Data.SetValueForKey(_analysisTypeFilterSettingKey.Name,
            FilterNutrientValueTypes == null ? "" : FilterNutrientValueTypes.Select(x => x.Name).ToJson());

        // Keep selection in filters
        AnalysisFilterDropdownContext.SelectedFilterValues[NutrientTypeToken].Clear();
        AnalysisFilterDropdownContext.SelectedFilterValues[NutrientTypeToken].AddRange(FilterNutrientValueTypes.Select(x => x.Name));

        AnalysisButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
        ApplyAnalysisFilters();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Builds two Or groups joined by And. For WithValues, a row passes the view group when it has
    /// a value or a constraint; for WithConstraints, only when it has a constraint; for any other
    /// view the group stays empty. The type group matches any checked type name.
    /// </summary>
    private void ApplyAnalysisFilters()
    {
        var nutrientView = new NorrorelFilter<ProductionOrderAnalysisRow>();
        if (NutrientViewName == BestmixRecipeViewAnalysis.WithValues.Name)
        {
            nutrientView.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasValue, NorrorelFilterOperator.Equal, true);
            nutrientView.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasConstraint, NorrorelFilterOperator.Equal, true);
        }
        else if (NutrientViewName == BestmixRecipeViewAnalysis.WithConstraints.Name)
        {
            nutrientView.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasConstraint, NorrorelFilterOperator.Equal, true);
        }

        if (nutrientView.FilterFields.Any())
        {
            //Add filter here, after confirming a filter exists, or it will always be included
            nutrientView.AddFilterField(NorrorelBooleanOperator.Or, x => x.NutrientId, NorrorelFilterOperator.Equal, _dryMatterId);
        }

        var nutrientTypes = new NorrorelFilter<ProductionOrderAnalysisRow>();
        if (!FilterNutrientValueTypes.IsNullOrEmpty())
        {
            foreach (var nutrientValueType in FilterNutrientValueTypes)
            {
                nutrientTypes.AddFilterField(NorrorelBooleanOperator.Or, x => x.NutrientValueTypeName, NorrorelFilterOperator.Equal, nutrientValueType.Name);
            }
        }

        // The type group always lets dry matter through, so the dry matter row passes it even when
        // no type is checked.
        nutrientTypes.AddFilterField(NorrorelBooleanOperator.Or, x => x.NutrientId, NorrorelFilterOperator.Equal, _dryMatterId);

        // Example: WithConstraints with one checked type shows rows that have a constraint and
        // that type, plus the dry matter row, which passes both groups by its id.
        var filter = new NorrorelFilter<ProductionOrderAnalysisRow>(NorrorelBooleanOperator.And, nutrientView, nutrientTypes);
        // Replaces the whole fixed filter on the grid on every call.
        AnalysisContext.FixedFilter = filter;
    }

    /// <summary>
    /// Stores the chosen table and applies it at once when the tab is active. Otherwise the work is
    /// deferred to OnActivated. _nutrientSelectionTableLoaded is not changed here.
    /// </summary>
    public void OnAfterNutrientSelectionTableSelected(ListNutrientSelectionTable nutrientSelectionTable)
    {
        NutrientSelectionTable = nutrientSelectionTable;
        if (IsActive)
        {
            ApplyNutrientSelectionTable();
            return;
        }

        _applyNutrientSelectionTableOnActivate = true;
    }

    /// <summary>
    /// Defines the columns, the decorators and the edit callbacks. Items and sequencer are given as
    /// lambdas, so later assignments to Analysis and AnalysisContextSequencer are picked up without
    /// building the context again.
    /// </summary>
    private NorrorelGridContext<ProductionOrderAnalysisRow> BuildAnalysisGridContext()
    {
        var context = new NorrorelGridContext<ProductionOrderAnalysisRow>
        {
            ShowAutoFilterRow = false
        };
        context.AddFieldLabel(Attr.ProductionOrderAnalysisGridFieldKey.Code, x => x.Nutrient.Code);
        context.AddFieldLabel(Attr.ProductionOrderAnalysisGridFieldKey.Descr, x => x.Nutrient.DescriptionText);
        context.AddFieldLabel(Attr.ProductionOrderAnalysisGridFieldKey.ExtDescr, x => x.Nutrient.ExtendedDescriptionText).WithIsVisible(false);
        context.AddFieldLabel(Attr.ProductionOrderAnalysisGridFieldKey.Unit, x => x.Unit.DescriptionOrNoDescription);
        context.AddFieldLabel(Attr.ProductionOrderAnalysisGridFieldKey.Type, x => x.NutrientValueType.DisplayValue);
        context.AddFieldCheckBox(Attr.ProductionOrderAnalysisGridFieldKey.Use, x => x.Use, false);

        // Row properties handed to each restriction decorator as the values it depends on.
        Expression<Func<ProductionOrderAnalysisRow, object>>[] decorationFields =
        [
            x => x.VisualMinimum,
            x => x.VisualMaximum,
            x => x.VisualLowerLimit,
            x => x.VisualUpperLimit,
            x => x.VisualTarget,
            x => x.DisplayValueOnType,
            x => x.CalculatedDisplayValueOnType,
            x => x.MinimumFromEquation,
            x => x.MaximumFromEquation,
            x => x.LowerLimitFromEquation,
            x => x.UpperLimitFromEquation,
            x => x.TargetFromEquation,
            x => x.SupplyFromEquation
        ];

        // The value column and the calculated value column both use the restriction decorator,
        // passing their own field name.
        context.AddFieldNumeric(BestmixToken.Field_POValueStar, x => x.DisplayValueOnType.Value, isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals)
            .WithDecorator(x => AnalysisRestrictionsDecorator(x, "DisplayValueOnType"), decorationFields);

        context.AddFieldNumeric(Attr.ProductionOrderAnalysisGridFieldKey.POValue, x => x.CalculatedDisplayValueOnType, isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals)
            .WithDecorator(x => AnalysisRestrictionsDecorator(x, "CalculatedDisplayValueOnType"), decorationFields);

        context.AddFieldNumeric(Attr.ProductionOrderAnalysisGridFieldKey.ProductValue, x => x.ProductDisplayValueOnType, isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals)
            .WithDecorator(ProductCalculatedDisplayValueDecorator);

        context.AddFieldNumeric(Attr.ProductionOrderAnalysisGridFieldKey.PreviousPOValue, x => x.PreviousDisplayValueOnType, isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals);

        // The four constraint columns and the target column are editable only when the matching
        // permission is present at build time and the row is not read-only. Each edit passes the
        // row property name to SetFormulaNutrientConstraintValue.
        context.AddFieldNumeric(Attr.ProductionOrderAnalysisGridFieldKey.Minimum, x => x.VisualMinimum, HasFunctionManageNutrientConstraints, numberOfDecimalsBindingPath: x => x.NumberOfDecimals, onGridCellUserEdited: arg => SetFormulaNutrientConstraintValue(nameof(ProductionOrderAnalysisRow.VisualMinimum), arg))
            .WithDynamicIsReadonly<ProductionOrderAnalysisRow>(x => x.IsReadonly)
            .WithDecorator(x => AnalysisRestrictionsDecorator(x, "VisualMinimum"), decorationFields);

        context.AddFieldNumeric(Attr.ProductionOrderAnalysisGridFieldKey.Maximum, x => x.VisualMaximum, HasFunctionManageNutrientConstraints, numberOfDecimalsBindingPath: x => x.NumberOfDecimals, onGridCellUserEdited: arg => SetFormulaNutrientConstraintValue(nameof(ProductionOrderAnalysisRow.VisualMaximum), arg))
            .WithDynamicIsReadonly<ProductionOrderAnalysisRow>(x => x.IsReadonly)
            .WithDecorator(x => AnalysisRestrictionsDecorator(x, "VisualMaximum"), decorationFields);

        context.AddFieldNumeric(Attr.ProductionOrderAnalysisGridFieldKey.LowerLimit, x => x.VisualLowerLimit, HasFunctionManageLowerAndUpperLimits, numberOfDecimalsBindingPath: x => x.NumberOfDecimals, onGridCellUserEdited: arg => SetFormulaNutrientConstraintValue(nameof(ProductionOrderAnalysisRow.VisualLowerLimit), arg))
            .WithDynamicIsReadonly<ProductionOrderAnalysisRow>(x => x.IsReadonly)
            .WithDecorator(x => AnalysisRestrictionsDecorator(x, "VisualLowerLimit"), decorationFields);

        context.AddFieldNumeric(Attr.ProductionOrderAnalysisGridFieldKey.UpperLimit, x => x.VisualUpperLimit, HasFunctionManageLowerAndUpperLimits, numberOfDecimalsBindingPath: x => x.NumberOfDecimals, onGridCellUserEdited: arg => SetFormulaNutrientConstraintValue(nameof(ProductionOrderAnalysisRow.VisualUpperLimit), arg))
            .WithDynamicIsReadonly<ProductionOrderAnalysisRow>(x => x.IsReadonly)
            .WithDecorator(x => AnalysisRestrictionsDecorator(x, "VisualUpperLimit"), decorationFields);

        context.AddFieldNumeric(Attr.ProductionOrderAnalysisGridFieldKey.Target, x => x.VisualTarget, HasFunctionManageNutrientConstraints, numberOfDecimalsBindingPath: x => x.NumberOfDecimals, onGridCellUserEdited: arg => SetFormulaNutrientConstraintValue(nameof(ProductionOrderAnalysisRow.VisualTarget), arg))
            .WithDynamicIsReadonly<ProductionOrderAnalysisRow>(x => x.IsReadonly)
            .WithDecorator(x => AnalysisRestrictionsDecorator(x, "VisualTarget"), decorationFields);

        context.AddFieldNumeric(Attr.ProductionOrderAnalysisGridFieldKey.DifferenceAbs, x => x.VisualDifferenceAbsolute, isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals);

        // Percentage difference uses a fixed 2 decimals instead of the row's NumberOfDecimals.
        context.AddFieldNumeric(Attr.ProductionOrderAnalysisGridFieldKey.DifferencePercentage, x => x.VisualDifferencePercentage, false, 2);

        context.DynamicItems = () => Analysis;
        // Keeps SelectedNutrientSequenceId in step with the grid's selection.
        context.SelectedItemChanged = SelectedNutrientChanged;
        context.DynamicSequencer = () => AnalysisContextSequencer;
        context.HideEntitiesBlockedBySecurity = true;
        context.EnableCustomRowColoring = true;
        context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_analysisGridSettingKey);
        context.ApplyTemplateSettings(_analysisGridTemplateSettings);
        return context;
    }

    /// <summary>
    /// Every decorated column is checked against the same calculated value and the row's limits and
    /// equation flags. fieldName tells the common decorator which cell it is decorating.
    /// </summary>
    private NorrorelGridCellDecoration AnalysisRestrictionsDecorator(RowCellValue x, string fieldName)
    {
        var row = (ProductionOrderAnalysisRow)x.CurrentRow;
        var analysisValue = row.CalculatedDisplayValueOnType;
        var nutrientMin = row.VisualMinimum;
        var nutrientMax = row.VisualMaximum;
        var nutrientLower = row.VisualLowerLimit;
        var nutrientUpper = row.VisualUpperLimit;
        return CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(fieldName, nutrientMin, nutrientMax, nutrientLower, nutrientUpper, analysisValue, row, row.MinimumFromEquation, row.MaximumFromEquation, row.LowerLimitFromEquation, row.UpperLimitFromEquation, row.TargetFromEquation, row.SupplyFromEquation, row.CalculatedDisplayValueOnType, errorOnRow: true));
    }

    /// <summary>
    /// Adds the equation icon only when the flag is true; false or null leaves the cell
    /// undecorated.
    /// </summary>
    private NorrorelGridCellDecoration ProductCalculatedDisplayValueDecorator(RowCellValue x)
    {
        var cellDeco = new NorrorelGridCellDecoration();
        if (((ProductionOrderAnalysisRow)x.CurrentRow).ProductCalculatedDisplayValueOnType == true)
        {
            cellDeco.Icons.Add(new NorrorelGridIcon(BestmixImage.Equation, BestmixToken.ErrMsg_CalculatedByEquation));
        }
        return cellDeco;
    }

    /// <summary>
    /// Conditional formatting stays disabled until the method returns, including on the early
    /// return. The edit is sent to the controller with the order's typed id, the nutrient, the
    /// property name, the value type and the new value; the equation icon is updated after that
    /// call finishes.
    /// </summary>
    private async Task SetFormulaNutrientConstraintValue(string fieldName, RowCellValue arg)
    {
        using var _ = new ConditionalFormattingDisabler(AnalysisContext);
        if (arg.CurrentRow is not ProductionOrderAnalysisRow row)
        {
            return;
        }

        var productionOrderId = NorrorelTypedId.Create(BestmixDomainType.ProductionOrder, ProductionOrder.Id);
        var arguments = new ProductionOrderSetNutrientValueArg(productionOrderId, row.NutrientId, fieldName, row.NutrientValueTypeName, arg.CellValue);
        await _controller.OnNutrientConstraintValueEdited(arguments);
        Bestmix.Frontend.ViewModels.Helpers.ProductionOrderHelper.UpdateEquationIcon(row, fieldName);
    }

    /// <summary>
    /// Changes are ignored before initialization and for null rows, so clearing the grid selection
    /// does not overwrite the remembered sequence id.
    /// </summary>
    private Task SelectedNutrientChanged(ProductionOrderAnalysisRow row)
    {
        if (Initialized && row != null)
        {
            SelectedNutrientSequenceId = row.SequenceId;
        }

        return Task.CompletedTask;
    }
}
