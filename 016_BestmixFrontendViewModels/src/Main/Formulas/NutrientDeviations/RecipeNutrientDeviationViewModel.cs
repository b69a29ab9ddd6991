/*
 * Builds an editable grid of nutrient deviations for a recipe, with one row for each nutrient and
 * each constraint value type that applies to the entity. When activated or when an entity opens,
 * it reads the stored analysis view, analysis filter and nutrient selection table from user
 * settings. It then builds the filter dropdown, the rows and a sequencer, in that order. The grid
 * context is created once and reads rows, sequencer and fixed filter through delegates, so
 * reassigning those properties changes what the grid shows. Edits to deviation values or types go
 * through a shared function on the entity, which then gets optimization status Loaded and is
 * reported to the controller.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Business.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Interfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using NorrorelTranslateToken = Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken;
using BestmixFormulaNutrientValueType = Bestmix.Domain.NorrorelEnums.BestmixFormulaNutrientValueType;
using BestmixNutrientDeviationType = Bestmix.Domain.NorrorelEnums.BestmixNutrientDeviationType;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.NutrientDeviations;

public class RecipeNutrientDeviationViewModel : FormulaEditViewModelPartBase<Recipe>, IHasNutrientSelectionTable
{
    private readonly IFormulaCompositionController _controller;
    private readonly WorkingDataSet _workingDataSet;
    private readonly ApplicationSettings _applicationSettings;

    /// <summary>
    /// Builds the grid context here, before any entity is loaded. This works because its delegates
    /// read NutrientDeviationRows, GridContextSequencer and GridFilter only when the grid uses
    /// them.
    /// </summary>
    public RecipeNutrientDeviationViewModel(IFormulaCompositionController controller)
    {
        // Supplies the UnitSystemId for the placeholder analysis values that BuildConstraintRows
        // creates for nutrients without an analysis entry.
        _workingDataSet = new WorkingDataSet(ClientContext);
        // Supplies the base units that GetBaseUnitForType falls back to when no unit can be
        // derived from the analysis value.
        _applicationSettings = new ApplicationSettings(ClientContext.ApplicationSettings);
        _controller = controller;
        CreateConstraintsGridContext();
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_NutrientDeviation;

    private INorrorelFormContext? _nutrientSelectionTableFormContext;

    public INorrorelFormContext? NutrientSelectionTableFormContext
    {
        get => _nutrientSelectionTableFormContext;
        set => SetField(ref _nutrientSelectionTableFormContext, value);
    }

    private NorrorelMenuItemCollection? _filterButtons;

    public NorrorelMenuItemCollection? FilterButtons
    {
        get => _filterButtons;
        set => SetField(ref _filterButtons, value);
    }

    private NorrorelFilterDropdownContext? _nutrientFilterDropdownContext;

    /// <summary>
    /// Kept so the filter handlers can rewrite its selected values and OnActivated can call
    /// FilterEdited after rebuilding.
    /// </summary>
    private NorrorelFilterDropdownContext? NutrientFilterDropdownContext
    {
        get => _nutrientFilterDropdownContext;
        set => SetField(ref _nutrientFilterDropdownContext, value);
    }

    private NorrorelGridContext<NutrientDeviationRow>? _nutrientDeviationGridContext;

    public NorrorelGridContext<NutrientDeviationRow>? NutrientDeviationGridContext
    {
        get => _nutrientDeviationGridContext;
        set => SetField(ref _nutrientDeviationGridContext, value);
    }

    private NorrorelSequencer<NutrientDeviationRow, int>? _gridContextSequencer;

    /// <summary>
    /// Null while no nutrient selection table is chosen. BuildGridSequencer then clears it, and the
    /// grid reads it through DynamicSequencer.
    /// </summary>
    public NorrorelSequencer<NutrientDeviationRow, int>? GridContextSequencer
    {
        get => _gridContextSequencer;
        set => SetField(ref _gridContextSequencer, value);
    }

    private NorrorelFilter<NutrientDeviationRow>? _gridFilter;

    public NorrorelFilter<NutrientDeviationRow>? GridFilter
    {
        get => _gridFilter;
        set => SetField(ref _gridFilter, value);
    }

    private List<NutrientDeviationRow> _nutrientDeviationRows = new();

    /// <summary>
    /// BuildConstraintRows clears and refills this same list instead of assigning a new one, so the
    /// grid's DynamicItems delegate keeps pointing at the live rows.
    /// </summary>
    public List<NutrientDeviationRow> NutrientDeviationRows
    {
        get => _nutrientDeviationRows;
        set => SetField(ref _nutrientDeviationRows, value);
    }

    /// <summary>
    /// Starts as the All view and is replaced by the stored analysis-view setting in
    /// SetNutrientView, if one exists.
    /// </summary>
    private string _nutrientViewName = BestmixRecipeViewAnalysis.All.Name;

    public string NutrientViewName
    {
        get => _nutrientViewName;
        set => SetField(ref _nutrientViewName, value);
    }

    private List<BestmixFormulaNutrientValueType> _selectedNutrientTypeValues = new();

    /// <summary>
    /// The value types whose rows pass the type filter. Right after SetSelectedNutrientTypeValues
    /// it is the same list instance as UserSelectedAnalysisBaseValues, so removals in
    /// BuildFilterButtons affect both.
    /// </summary>
    public List<BestmixFormulaNutrientValueType> SelectedNutrientTypeValues
    {
        get => _selectedNutrientTypeValues;
        private set => SetField(ref _selectedNutrientTypeValues, value);
    }

    private NorrorelEnum? _nutrientViewToken;

    public NorrorelEnum? NutrientViewToken
    {
        get => _nutrientViewToken;
        private set => SetField(ref _nutrientViewToken, value);
    }

    private NorrorelEnum? _nutrientTypeToken;

    public NorrorelEnum? NutrientTypeToken
    {
        get => _nutrientTypeToken;
        private set => SetField(ref _nutrientTypeToken, value);
    }

    private List<BestmixFormulaNutrientValueType>? _userSelectedAnalysisBaseValues;

    /// <summary>
    /// The stored or default selection of value types. BuildFilterButtons uses it as the checked
    /// set of the analysis filter, so it must be set before that method runs.
    /// </summary>
    public List<BestmixFormulaNutrientValueType>? UserSelectedAnalysisBaseValues
    {
        get => _userSelectedAnalysisBaseValues;
        set => SetField(ref _userSelectedAnalysisBaseValues, value);
    }

    private ListNutrientSelectionTable? _nutrientSelectionTable;

    public ListNutrientSelectionTable? NutrientSelectionTable
    {
        get => _nutrientSelectionTable;
        set => SetField(ref _nutrientSelectionTable, value);
    }

    private bool _mandatoryNst;

    public bool MandatoryNST
    {
        get => _mandatoryNst;
        set => SetField(ref _mandatoryNst, value);
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // Reads once whether the template makes a nutrient selection table mandatory.
        MandatoryNST = _controller.GetTemplateMandatoryNST();
    }

    /// <summary>
    /// Runs the same steps as OnAfterEntityOpen, but without creating the selection-table form
    /// context. It ends with FilterEdited so the dropdown reflects the rebuilt state. The order
    /// matters: BuildFilterButtons needs the selected types and the view name, and
    /// BuildGridSequencer needs NutrientSelectionTable to be resolved, otherwise the sequencer
    /// stays null.
    /// </summary>
    public override async Task OnActivated()
    {
        await base.OnActivated();
        if (Entity == null) return;
        SetSelectedNutrientTypeValues();
        SetNutrientView();
        SetGridFilter();
        BuildFilterButtons();
        await SetNutrientSelectionTableFromUserSettings();
        await BuildConstraintRows();
        await BuildGridSequencer();
        NutrientFilterDropdownContext?.FilterEdited();
    }

    protected override async Task OnAfterEntityOpen()
    {
        SetSelectedNutrientTypeValues();
        SetNutrientView();
        SetGridFilter();
        BuildFilterButtons();
        await SetNutrientSelectionTableFromUserSettings();
        var nstSelection = _controller.GetPossibleNutrientSelectionTables();
        // Creates the dropdown form for the possible selection tables and registers
        // SelectNutrientSelectionTable as the callback for the user's choice.
        NutrientSelectionTableFormContext =
            await NutrientSelectionTableHelper.CreateNutrientSelectionTableFormContext<
                RecipeNutrientDeviationViewModel>(this, nstSelection, SelectNutrientSelectionTable);
        await BuildConstraintRows();
        await BuildGridSequencer();
    }

    /// <summary>
    /// Handles a selection-table pick from the form. It clears user sorting so the table's sequence
    /// order becomes visible, and stores the chosen Id (or null when cleared) in user settings. It
    /// then re-resolves the table from those settings before rebuilding rows and sequencer, so the
    /// final table comes from the available list rather than straight from the argument.
    /// </summary>
    private async Task SelectNutrientSelectionTable(ListNutrientSelectionTable? nutrientSelectionTable)
    {
        NutrientSelectionTable = nutrientSelectionTable;
        NutrientDeviationGridContext?.ClearUserSorting?.Invoke();
        var key = _controller.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsFormula_NutrientSelectionTable);
        UserSettingsService.Data.SetValueForKey(key!.Name, nutrientSelectionTable?.Id.ToString());
        await SetNutrientSelectionTableFromUserSettings();
        await BuildConstraintRows();
        await BuildGridSequencer();
    }

    /// <summary>
    /// Matches the stored selection-table setting against the tables available for the controller's
    /// possible selection. The helper decides the result when nothing matches.
    /// </summary>
    private async Task SetNutrientSelectionTableFromUserSettings()
    {
        var formulaNstKey = _controller.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsFormula_NutrientSelectionTable);
        var nstSelection = _controller.GetPossibleNutrientSelectionTables();
        var nutrientSelectionTables =
            await NutrientSelectionTableHelper.GetNutrientSelectionTables<RecipeNutrientDeviationViewModel>(this, nstSelection);
        NutrientSelectionTable =
            NutrientSelectionTableHelper.GetNutrientSelectionTableFromUserSettings(formulaNstKey, nutrientSelectionTables);
    }

    /// <summary>
    /// Leaves NutrientViewName unchanged when no view has been stored.
    /// </summary>
    private void SetNutrientView()
    {
        var userSettingsKey = _controller.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsFormula_AnalysisView);
        var userSetting = UserSettingsService.Data.GetValueForKey(userSettingsKey!.Name);
        if (userSetting != null)
        {
            NutrientViewName = userSetting;
        }
    }

    /// <summary>
    /// A stored setting takes precedence. Otherwise the defaults depend on the entity: a
    /// concentrate gets GetAll; a recipe with neither absolute composition nor feeding rate gets
    /// GetNonAbsolute; anything else gets GetAllNonConcentrate. For example, a non-concentrate with
    /// a feeding rate gets GetAllNonConcentrate. A whitespace-only setting also counts as nothing
    /// stored.
    /// </summary>
    private void SetSelectedNutrientTypeValues()
    {
        var userSettingsKey = _controller.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsFormula_AnalysisFilter);
        var userSetting = UserSettingsService.Data.GetValueForKey(userSettingsKey?.Name);

        List<BestmixFormulaNutrientValueType> nutrientValueTypes;
        if (string.IsNullOrWhiteSpace(userSetting))
        {
            if (Entity.FormulateAsConcentrate)
            {
                nutrientValueTypes = FormulaNutrientConstraintHelper.GetAll(Entity.LiquidRecipe);
            }
            else if (!Entity.HasAbsoluteComposition && !Entity.HasFeedingRate)
            {
                nutrientValueTypes = FormulaNutrientConstraintHelper.GetNonAbsolute(Entity.LiquidRecipe);
            }
            else
            {
                nutrientValueTypes = FormulaNutrientConstraintHelper.GetAllNonConcentrate(Entity.LiquidRecipe);
            }
        }
        else
        {
            // Reads the JSON list of type names written by OnNutrientTypeFilterFieldsEdited. A
            // stored empty list serializes to a non-blank string, so it produces an empty
            // selection instead of the defaults.
            nutrientValueTypes = userSetting.FromJson<List<string>>()!
                .Select(BestmixFormulaNutrientValueType.GetByName).ToList();
        }

        UserSelectedAnalysisBaseValues = nutrientValueTypes;
        // Both properties now refer to one list instance, which BuildFilterButtons relies on when
        // it removes unavailable types.
        SelectedNutrientTypeValues = UserSelectedAnalysisBaseValues;
    }

    /// <summary>
    /// Builds a new dropdown context on each call with two groups: the view group (All or
    /// WithConstraints) and the analysis-type group. Both groups are pre-selected from the current
    /// state, and the context is wrapped in a single filter button.
    /// </summary>
    private void BuildFilterButtons()
    {
        var filterItems = new NorrorelMenuItemCollection();
        var nutrientFilterDropdownContext = new NorrorelFilterDropdownContext();
        nutrientFilterDropdownContext.AddEnumFilterCheckFieldsOr(new[] { BestmixRecipeViewAnalysis.All, BestmixRecipeViewAnalysis.WithConstraints },
            BestmixRecipeViewAnalysis.GetByName(NutrientViewName),
            BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Nutrient), OnNutrientViewFilterEdited);

        // Picks which types can be offered, and the same table is repeated in BuildConstraintRows
        // so that filter options and grid rows match. With neither absolute composition nor
        // feeding rate, a concentrate gets GetAllNonAbsolute and others get GetNonAbsolute.
        // Otherwise a concentrate gets GetAll and others get GetAllNonConcentrate. This differs
        // from the defaults in SetSelectedNutrientTypeValues only for a concentrate without
        // absolute composition or feeding rate.
        var availableFormulaNutrientValueTypes =
            Entity is { HasAbsoluteComposition: false, HasFeedingRate: false }
                ? Entity.FormulateAsConcentrate
                    ? FormulaNutrientConstraintHelper.GetAllNonAbsolute(Entity.LiquidRecipe)
                    : FormulaNutrientConstraintHelper.GetNonAbsolute(Entity.LiquidRecipe)
                : Entity.FormulateAsConcentrate
                    ? FormulaNutrientConstraintHelper.GetAll(Entity.LiquidRecipe)
                    : FormulaNutrientConstraintHelper.GetAllNonConcentrate(Entity.LiquidRecipe);

        // An invalid reference nutrient or value makes OnRef unusable. Removing it from the
        // selection also removes it from UserSelectedAnalysisBaseValues, because the lists are
        // shared at this point.
        if (Entity.HasInvalidReferenceNutrientAndValue)
        {
            availableFormulaNutrientValueTypes.Remove(BestmixFormulaNutrientValueType.OnRef);
            SelectedNutrientTypeValues.Remove(BestmixFormulaNutrientValueType.OnRef);
        }

        // Without a density, volume-based values cannot be offered, so OnVolume is removed in the
        // same way as OnRef.
        if (Entity.Density == null)
        {
            availableFormulaNutrientValueTypes.Remove(BestmixFormulaNutrientValueType.OnVolume);
            SelectedNutrientTypeValues.Remove(BestmixFormulaNutrientValueType.OnVolume);
        }

        // The checked set is taken from the base selection, which has already lost any OnRef or
        // OnVolume removed above.
        nutrientFilterDropdownContext.AddEnumFilterCheckFieldsAnd(availableFormulaNutrientValueTypes,
            new HashSet<BestmixFormulaNutrientValueType>(UserSelectedAnalysisBaseValues!),
            BestmixToken.UiLabel_AnalysisFilter, OnNutrientTypeFilterFieldsEdited);

        // The dropdown's defaults are the All view plus every type still available after the
        // removals.
        nutrientFilterDropdownContext.DefaultFilterValues.Add(BestmixRecipeViewAnalysis.All);
        nutrientFilterDropdownContext.DefaultFilterValues.AddRange(availableFormulaNutrientValueTypes);

        NutrientViewToken = BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Nutrient);
        NutrientTypeToken = BestmixToken.UiLabel_AnalysisFilter;

        // Selected values are keyed by the same two tokens that the edit handlers later use to
        // clear and refill each group.
        nutrientFilterDropdownContext.SelectedFilterValues.Add(NutrientViewToken, new HashSet<string>());
        nutrientFilterDropdownContext.SelectedFilterValues.Add(NutrientTypeToken, new HashSet<string>());

        nutrientFilterDropdownContext.SelectedFilterValues[NutrientViewToken].Add(NutrientViewName.AsToken());
        nutrientFilterDropdownContext.SelectedFilterValues[NutrientTypeToken]
            .AddRange(SelectedNutrientTypeValues.Select(x => x.Name));

        NutrientFilterDropdownContext = nutrientFilterDropdownContext;

        var filterButton = new NorrorelMenuFilterButton(NutrientFilterDropdownContext);
        filterItems.Add(filterButton);

        FilterButtons = filterItems;
    }
    
    /// <summary>
    /// Makes the picked field the view, replaces the group's selection with it, and persists it as
    /// the analysis-view setting. Only the grid filter is rebuilt; the rows stay as they are.
    /// </summary>
    private Task OnNutrientViewFilterEdited(FilterArgs arg)
    {
        NutrientViewName = arg.FilterFieldName;
        NutrientFilterDropdownContext!.SelectedFilterValues[NutrientViewToken!].Clear();
        NutrientFilterDropdownContext.SelectedFilterValues[NutrientViewToken!].Add(NutrientViewName);
        var userSettingsKey = _controller.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsFormula_AnalysisView);
        UserSettingsService.Data.SetValueForKey(userSettingsKey!.Name, NutrientViewName);
        NutrientFilterDropdownContext.FilterEdited();
        SetGridFilter();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Maps each checked field name to its value type; an empty argument gives an empty list. The
    /// result replaces the selection, is written back to the dropdown, stored as a JSON list of
    /// names and applied to the grid filter.
    /// </summary>
    private Task OnNutrientTypeFilterFieldsEdited(IList<FilterArgs> arg)
    {
        var nutrientValueTypes = arg.Any() ? arg
            .Select(f => BestmixFormulaNutrientValueType.GetByName(f.FilterFieldName)).ToList() : new List<BestmixFormulaNutrientValueType>();

        SelectedNutrientTypeValues = nutrientValueTypes;
        NutrientFilterDropdownContext!.SelectedFilterValues[NutrientTypeToken!].Clear();
        NutrientFilterDropdownContext.SelectedFilterValues[NutrientTypeToken!]
            .AddRange(SelectedNutrientTypeValues.Select(x => x.Name));
        var userSettingsKey = _controller.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsFormula_AnalysisFilter);
        UserSettingsService.Data.SetValueForKey(userSettingsKey!.Name,
            SelectedNutrientTypeValues == null ? "" : SelectedNutrientTypeValues.Select(x => x.Name).ToJson());
        NutrientFilterDropdownContext.FilterEdited();
        SetGridFilter();

        return Task.CompletedTask;
    }

    /// <summary>
    /// Combines a view filter and a type filter with AND. For the WithConstraints view, a row
    /// passes the view part when any of the six deviation or constraint conditions holds, since
    /// they are joined with OR. For the All view no view conditions are added.
    /// </summary>
    private void SetGridFilter()
    {
        var viewFilter = new NorrorelFilter<NutrientDeviationRow>();
        var typeFilter = new NorrorelFilter<NutrientDeviationRow>();

        if (NutrientViewName == BestmixRecipeViewAnalysis.WithConstraints.Name)
        {
            viewFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.VisualDeviationMinimum, NorrorelFilterOperator.Contains, true);
            viewFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.VisualDeviationMaximum, NorrorelFilterOperator.Contains, true);
            viewFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.AnalysisConstraint.Minimum, NorrorelFilterOperator.Contains, true);
            viewFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.AnalysisConstraint.Maximum, NorrorelFilterOperator.Contains, true);
            viewFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.AnalysisConstraint.LowerLimit, NorrorelFilterOperator.Contains, true);
            viewFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.AnalysisConstraint.UpperLimit, NorrorelFilterOperator.Contains, true);
        }

        // Adds one OR'ed equality on ConstraintTypeName per selected type. For example, selecting
        // OnRef and OnVolume lets through rows whose type name equals either one. An empty
        // selection adds no type conditions.
        if (SelectedNutrientTypeValues != null && SelectedNutrientTypeValues.Any())
        {
            foreach (var type in SelectedNutrientTypeValues)
            {
                typeFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.ConstraintTypeName, NorrorelFilterOperator.Equal, type.Name);
            }
        }

        var fullfilter = new NorrorelFilter<NutrientDeviationRow>(NorrorelBooleanOperator.And, viewFilter, typeFilter);
        GridFilter = fullfilter;
    }

    /// <summary>
    /// Rebuilds every row: nutrients ordered by Id, and for each nutrient one row per applicable
    /// type in the helper's order. Three nutrients and two types give six rows. The existing
    /// deviation and constraint found by domain key are passed to the row as they are.
    /// </summary>
    private async Task BuildConstraintRows()
    {
        // The shared list is emptied before the awaited API call and filled only at the end, so
        // during the call the grid sees no rows.
        NutrientDeviationRows.Clear();

        var rows = new List<NutrientDeviationRow>();

        var nutrientConstraintTypes =
            Entity is { HasAbsoluteComposition: false, HasFeedingRate: false }
                ? Entity.FormulateAsConcentrate
                    ? FormulaNutrientConstraintHelper.GetAllNonAbsolute(Entity.LiquidRecipe)
                    : FormulaNutrientConstraintHelper.GetNonAbsolute(Entity.LiquidRecipe)
                : Entity.FormulateAsConcentrate
                    ? FormulaNutrientConstraintHelper.GetAll(Entity.LiquidRecipe)
                    : FormulaNutrientConstraintHelper.GetAllNonConcentrate(Entity.LiquidRecipe);

        if (Entity.HasInvalidReferenceNutrientAndValue)
        {
            // Same removals as in BuildFilterButtons, so no row is created for a type that the
            // filter cannot offer.
            nutrientConstraintTypes.Remove(BestmixFormulaNutrientValueType.OnRef);
        }

        if (Entity.Density == null)
        {
            nutrientConstraintTypes.Remove(BestmixFormulaNutrientValueType.OnVolume);
        }

        var nutrients = await ApiClient.GetListObjects<ListNutrient>();
        foreach (var nutrient in nutrients.OrderBy(x => x.Id))
        {
            // A nutrient without an analysis entry gets a placeholder value in the working unit
            // system. It is used only to work out decimals and unit.
            var analysisValue = Entity.Analysis.GetByNutrientId(nutrient.Id) ?? new AnalysisValue
            {
                NutrientId = nutrient.Id,
                UnitSystemId = _workingDataSet.UnitSystemId
            };

            foreach (var ncType in nutrientConstraintTypes)
            {
                var deviationDomainKey = new NutrientDeviation(nutrient.Id, ncType.Name).DomainKey;
                var deviation = Entity.NutrientDeviationValues.GetByDomainKey(deviationDomainKey);

                var ncDomainKey = new NutrientConstraint
                {
                    NutrientId = nutrient.Id,
                    ConstraintTypeName = ncType.Name
                }.DomainKey;

                var constraint = Entity.NutrientConstraints.GetByDomainKey(ncDomainKey);

                var numberOfDecimals = AnalysisDisplayValueHelper.NumberOfDecimals(analysisValue, ncType);
                // When the analysis value yields no unit, the unit falls back to the application
                // base unit for the nutrient's unit type.
                var unit = AnalysisDisplayValueHelper.Unit(analysisValue, ncType) ?? GetBaseUnitForType(nutrient.UnitTypeName);
                
                var constraintRow = new NutrientDeviationRow(nutrient, numberOfDecimals, unit!.DescriptionOrNoDescription,
                    ncType.Name, deviation, constraint);
                rows.Add(constraintRow);
            }
        }

        NutrientDeviationRows.AddRange(rows);
    }
    
    /// <summary>
    /// Maps the unit type name to a base unit. Any name other than the three listed, including an
    /// unknown one, gets BaseUnitOther.
    /// </summary>
    private ListUnit? GetBaseUnitForType(string unitTypeName)
    {
        return unitTypeName switch
        {
            "WeightUnit" => _applicationSettings.BaseUnitWeight,
            "VolumeUnit" => _applicationSettings.BaseUnitVolume,
            "CurrencyUnit" => _applicationSettings.BaseUnitCurrency,
            _ => _applicationSettings.BaseUnitOther
        };
    }

    /// <summary>
    /// Clears the sequencer when no table is selected. Otherwise it loads the full table from the
    /// domain object cache, derives sequence ids for the constrained nutrients, and asks the table
    /// for the order that applies to the entity's animal type. Rows are then ordered through their
    /// SequenceId.
    /// </summary>
    private async Task BuildGridSequencer()
    {
        if (NutrientSelectionTable == null)
        {
            GridContextSequencer = null;
            return;
        }

        var selectedNutrientSelectionTable =
            await ApplicationServices.SharedBusinessServices.DomainObjectCache.Cache<NutrientSelectionTable>(
                NutrientSelectionTable.Id);
        var nutrientSequence = GetNutrientsWithConstraintsSequence();
        var nutrientsWithSequence =
            selectedNutrientSelectionTable.NutrientSelectionValues.GetNutrientSequenceForAnimalTypeWithType(
                Entity.AnimalTypeId, nutrientSequence);
        GridContextSequencer = new NorrorelSequencer<NutrientDeviationRow, int>(x => x.SequenceId, nutrientsWithSequence);
    }

    /// <summary>
    /// Takes only constraints for which HasConstraintWithoutApplyUse holds, in Id order. Each one
    /// becomes the sequence id computed from its nutrient and constraint type.
    /// </summary>
    private List<int> GetNutrientsWithConstraintsSequence()
    {
        var ncTuples = Entity.NutrientConstraints
            .Where(x => x.HasConstraintWithoutApplyUse)
            .OrderBy(x => x.Id)
            .Select(nc =>
                NutrientSequenceHelper.CalculateSequenceId(nc.NutrientId, nc.ConstraintType)
            );

        return ncTuples.ToList();
    }

    /// <summary>
    /// Defines the columns: code, description, a hidden extended description, unit and type. These
    /// are followed by four constraint numbers passed false and no callback, then the deviation
    /// type lookup, and the two deviation numbers passed true with an edit callback. Each numeric
    /// column takes its decimal count from the row.
    /// </summary>
    private void CreateConstraintsGridContext()
    {
        NorrorelGridContext<NutrientDeviationRow> gridContext = new NorrorelGridContext<NutrientDeviationRow>();

        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.DescriptionText);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Nutrient.ExtendedDescriptionText)
            .WithIsVisible(false);
        gridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.UnitDescription);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.ConstraintTypeDescription);

        gridContext.AddFieldNumeric(BestmixToken.Field_Minimum, x => x.AnalysisConstraint.VisualMinimum, false,
            y => y.NumberOfDecimals);
        gridContext.AddFieldNumeric(BestmixToken.Field_Maximum, x => x.AnalysisConstraint.VisualMaximum, false,
            y => y.NumberOfDecimals);
        gridContext.AddFieldNumeric(BestmixToken.Field_LowerLimit, x => x.AnalysisConstraint.VisualLowerLimit, false,
            y => y.NumberOfDecimals);
        gridContext.AddFieldNumeric(BestmixToken.Field_UpperLimit, x => x.AnalysisConstraint.VisualUpperLimit, false,
            y => y.NumberOfDecimals);

        gridContext.AddFieldEnumLookup(BestmixToken.Field_DeviationType, x => x.DeviationType, BestmixNutrientDeviationType.GetAll(),
            NutrientDeviationTypeEdited, false);

        gridContext.AddFieldNumeric(BestmixToken.Field_DeviationMinimum, x => x.VisualDeviationMinimum, true, x => x.NumberOfDecimals,
            x => NutrientDeviationEdited(x, nameof(NutrientDeviation.DeviationMinimum)));
        gridContext.AddFieldNumeric(BestmixToken.Field_DeviationMaximum, x => x.VisualDeviationMaximum, true, x => x.NumberOfDecimals,
            x => NutrientDeviationEdited(x, nameof(NutrientDeviation.DeviationMaximum)));

        // Column layout settings are stored under the template-specific key for this grid.
        gridContext.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(_controller.GetOrCreateUserTemplateKey(UserSettingKey.Recipe_NutrientDeviationGrid));
        gridContext.DynamicItems = () => NutrientDeviationRows;
        gridContext.DynamicSequencer = () => GridContextSequencer;
        gridContext.DynamicFixedFilter = () => GridFilter;

        NutrientDeviationGridContext = gridContext;
    }

    /// <summary>
    /// Handles edits to one or more cells of a deviation column in a single call. Each edited row
    /// adds its nutrient, type name and the current visual value of the field named by fieldName.
    /// One shared-function call then applies all values, after which the entity's optimization
    /// status is set to Loaded and the controller is notified. A field name other than the two
    /// handled ones adds no values.
    /// </summary>
    private async Task NutrientDeviationEdited(List<RowCellValue> arg, string fieldName)
    {
        var formulaNutrientDeviationArg = new FormulaSetNutrientDeviationArg { FieldName = fieldName };
        foreach (var rowCellValue in arg)
        {
            var row = (NutrientDeviationRow)rowCellValue.CurrentRow;
            switch (fieldName)
            {
                case nameof(NutrientDeviation.DeviationMinimum):
                    formulaNutrientDeviationArg.NutrientDeviationValues.Add(new FormulaSetNutrientDeviationArg.NutrientDeviationValue(row.ConstraintTypeName, row.Nutrient.Id , row.VisualDeviationMinimum));
                    break;
                case nameof(NutrientDeviation.DeviationMaximum):
                    formulaNutrientDeviationArg.NutrientDeviationValues.Add(new FormulaSetNutrientDeviationArg.NutrientDeviationValue(row.ConstraintTypeName, row.Nutrient.Id , row.VisualDeviationMaximum));
                    break;
            }
        }

        await ExecuteSharedFunction(SharedFunction.FormulaSetNutrientDeviationValue, Entity, formulaNutrientDeviationArg);
        Entity.OptimizationStatusName = BestmixFormulaOptimizationStatus.Loaded.Name;
        _controller.OnNutrientDeviationsEdited(Entity);
    }
    
    /// <summary>
    /// Sends a single row's new deviation type as its name, then follows the same apply, status and
    /// notify steps as a value edit.
    /// </summary>
    private async Task NutrientDeviationTypeEdited(NutrientDeviationRow row, BestmixNutrientDeviationType type)
    {
        var formulaNutrientDeviationArg = new FormulaSetNutrientDeviationArg { FieldName = nameof(NutrientDeviationRow.DeviationType) };
        formulaNutrientDeviationArg.NutrientDeviationValues.Add(new FormulaSetNutrientDeviationArg.NutrientDeviationValue(row.ConstraintTypeName, row.Nutrient.Id, type.Name));
        
        await ExecuteSharedFunction(SharedFunction.FormulaSetNutrientDeviationValue, Entity, formulaNutrientDeviationArg);
        Entity.OptimizationStatusName = BestmixFormulaOptimizationStatus.Loaded.Name;
        _controller.OnNutrientDeviationsEdited(Entity);
    }
}
