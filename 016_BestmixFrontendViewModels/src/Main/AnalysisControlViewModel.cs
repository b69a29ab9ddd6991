/*
 * Builds and drives an editable grid of nutrient constraint rows for one entity, with one row per
 * nutrient and ingredient value type. The constructor stores the entity, its template and four
 * user-setting keys. OnInitialized then builds the rows, restores filters and the selected
 * nutrient selection table from user settings, and only then builds the table dropdown, the filter
 * button and the grid before applying the fixed filter. The table choice sets row ordering through
 * a sequencer. Filter edits rewrite the grid's fixed filter and persist their choice, and cell
 * edits are sent to a shared domain function rather than changing rows locally.
 */
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Frontend.ViewModels.Main;

/// <summary>
/// TEntity must expose nutrient constraints, an animal type and domain-object identity; the animal
/// type picks the nutrient sequence and the constraints fill the rows.
/// </summary>
public class AnalysisControlViewModel<TEntity> : ViewModelBase, IHasNutrientSelectionTable
    where TEntity : IHasNutrientConstraints, IHasAnimalType, IDomainObject
{
    private INorrorelFormContext? _nutrientSelectionTableFormContext;
    private NorrorelMenuItemCollection? _analysisButtons;
    private NorrorelFilterDropdownContext? _analysisFilterDropdownContext;
    /// <summary>
    /// Starts at the All view and is replaced only when a stored view name exists.
    /// </summary>
    private string _nutrientViewName = BestmixEntityViewFilter.All.Name;
    private NorrorelEnum? _nutrientViewToken;
    /// <summary>
    /// Replaced once from user settings at start-up, then cleared and refilled in place by
    /// OnNutrientTypeFilterEdited.
    /// </summary>
    private List<BestmixIngredientNutrientValueType> _selectedNutrientTypeValues = [];
    private NorrorelEnum? _nutrientTypeToken;
    private ListNutrientSelectionTable? _nutrientSelectionTable;
    private bool _mandatoryNST;
    private NorrorelGridContext<AnalysisRow>? _analysisContext;
    private NorrorelSequencer<AnalysisRow, int>? _analysisContextSequencer;
    /// <summary>
    /// Set once in the constructor and dereferenced with ! afterwards; it supplies the table
    /// selection mode, the default tables and MandatoryNST.
    /// </summary>
    private IHasNutrientSelectionTableSelection? _entityTemplate;
    private IHasNutrientConstraints? _entity;
    private AnalysisRowCollection? _analysis;
    /// <summary>
    /// Rows of this nutrient id are always OR-ed into the type filter, and into the view filter
    /// whenever that filter has conditions.
    /// </summary>
    private int? _dryMatterId;

    /// <summary>
    /// These keys name the stored grid layout, the selected table id, the nutrient view name and
    /// the JSON list of shown value types.
    /// </summary>
    private NorrorelUserSettingKey _analysisContextKey;
    private NorrorelUserSettingKey _nstSelectionKey;
    private NorrorelUserSettingKey _nutrientViewKey;
    private NorrorelUserSettingKey _showAnalysisValuesKey;

    /// <inheritdoc />
    public override NorrorelTranslateToken DisplayToken
        => BestmixToken.Navigation_Analysis;

    /// <summary>
    /// Every property setter here returns early on an equal value, so PropertyChanged fires only on
    /// a real change.
    /// </summary>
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

    public NorrorelMenuItemCollection? AnalysisButtons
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

    public string NutrientViewName
    {
        get => _nutrientViewName;
        private set
        {
            if (string.Equals(_nutrientViewName, value, StringComparison.Ordinal))
            {
                return;
            }

            _nutrientViewName = value;
            OnPropertyChanged(nameof(NutrientViewName));
        }
    }

    /// <summary>
    /// Equals compares list references here, so the in-place Clear and Add in
    /// OnNutrientTypeFilterEdited raise no PropertyChanged.
    /// </summary>
    public List<BestmixIngredientNutrientValueType> SelectedNutrientTypeValues
    {
        get => _selectedNutrientTypeValues;
        private set
        {
            if (Equals(_selectedNutrientTypeValues, value))
            {
                return;
            }

            _selectedNutrientTypeValues = value;
            OnPropertyChanged(nameof(SelectedNutrientTypeValues));
        }
    }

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
    /// Setting this does not reorder rows; SelectNutrientSelectionTable and OnInitialized follow it
    /// with ApplyNutrientSelectionTable.
    /// </summary>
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

    public NorrorelGridContext<AnalysisRow>? AnalysisContext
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

    public NorrorelSequencer<AnalysisRow, int>? AnalysisContextSequencer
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

    public AnalysisRowCollection? Analysis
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

    /// <summary>
    /// Init-only, and assigned once by the constructor from the application settings.
    /// </summary>
    public int? DryMatterId
    {
        get => _dryMatterId;
        init
        {
            if (Equals(_dryMatterId, value))
            {
                return;
            }

            _dryMatterId = value;
            OnPropertyChanged(nameof(DryMatterId));
        }
    }

    /// <summary>
    /// Evaluated on each read, so the empty-state callback checks read permission on the entity as
    /// it stands at that moment.
    /// </summary>
    public bool HasAccessRead => Permissions.HasDataPermission(_entity as IDomainObject, EntityPermission.Read);

    /// <inheritdoc />
    public AnalysisControlViewModel(
        TEntity entity,
        IHasNutrientSelectionTableSelection entityTemplate,
        NorrorelUserSettingKey analysisContextKey,
        NorrorelUserSettingKey nstSelectionKey,
        NorrorelUserSettingKey nutrientViewKey,
        NorrorelUserSettingKey showAnalysisValuesKey)
    {
        _entityTemplate = entityTemplate;
        _entity = entity;
        _analysisContextKey = analysisContextKey;
        _nstSelectionKey = nstSelectionKey;
        _nutrientViewKey = nutrientViewKey;
        _showAnalysisValuesKey = showAnalysisValuesKey;
        // DryMatterId is null when the setting has no value; ApplyNutrientFilter then compares
        // nutrient ids to null.
        DryMatterId = new ApplicationSettings(ClientContext).SystemNutrientDryMatterId;
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // The indicator is disposed when the method returns, so it covers all of the awaited steps
        // below.
        using var _ = new BusyIndicator(this);

        this.MandatoryNST = _entityTemplate!.MandatoryNST;
        // Analysis must exist before any call to ApplyNutrientSelectionTable, which reads it with
        // !.
        this.Analysis = await BuildAnalysis();
        // Filters are restored before BuildAnalysisButtons, because the filter dropdown seeds its
        // selections from NutrientViewName and SelectedNutrientTypeValues.
        this.GetFiltersFromUserSettings();
        await GetNutrientSelectionTableFromUserSettings();

        // Falls back to the template default only when user settings produced no table; if the
        // selection type name matches neither mode, the table stays null.
        if (this.NutrientSelectionTable is null)
        {
            if (_entityTemplate!.NstSelectionTypeName == BestmixNstSelectionType.PerNutrientSelectionTable.Name)
            {
                // Takes the first entry flagged IsDefault; the result is null when the list is
                // null or no entry is flagged.
                this.NutrientSelectionTable = _entityTemplate.NutrientSelectionTables
                    ?.FirstOrDefault(x => x.IsDefault)
                    ?.NutrientSelectionTable;
            }
            else if (_entityTemplate!.NstSelectionTypeName == BestmixNstSelectionType.PerFolder.Name)
            {
                this.NutrientSelectionTable = _entityTemplate.DefaultNutrientSelectionTable;
            }

            // Without a table, no sequencer is set here, unless the stored-id path already set
            // one.
            if (this.NutrientSelectionTable is not null)
            {
                await this.ApplyNutrientSelectionTable();
            }
        }

        // ApplyNutrientFilter does nothing while AnalysisContext is null, so the grid must be
        // built first.
        this.NutrientSelectionTableFormContext = await this.BuildNutrientSelectionTableFormContext();
        this.AnalysisButtons = this.BuildAnalysisButtons();
        this.AnalysisContext = BuildAnalysisContext();
        ApplyNutrientFilter();
    }

    /// <summary>
    /// Six text columns and three numeric columns; the numeric values show with each row's
    /// NumberOfDecimals and report edits to the three handlers below.
    /// </summary>
    private NorrorelGridContext<AnalysisRow> BuildAnalysisContext()
    {
        var analysisContext = new NorrorelGridContext<AnalysisRow>();

        analysisContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);
        analysisContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.DescriptionText);
        // Shown as a column but hidden until the user turns it on.
        analysisContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Nutrient.ExtendedDescriptionText).WithIsVisible(false);
        analysisContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit.DescriptionOrNoDescription);
        analysisContext.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.NutrientConstraint.ConstraintType.DisplayValue);
        analysisContext.AddFieldNumeric(BestmixToken.Field_Target, x => x.NutrientConstraint.VisualTarget, true, x => x.NumberOfDecimals, OnTargetEdited);
        analysisContext.AddFieldNumeric(GridFieldKeys.FormulaAnalysisGridFieldKey.MinimumGuaranteed.TranslateToken, x => x.NutrientConstraint.VisualMinimumGuaranteed, true, x => x.NumberOfDecimals, OnMinimumGuaranteedEdited);
        analysisContext.AddFieldNumeric(GridFieldKeys.FormulaAnalysisGridFieldKey.MaximumGuaranteed.TranslateToken, x => x.NutrientConstraint.VisualMaximumGuaranteed, true, x => x.NumberOfDecimals, OnMaximumGuaranteedEdited);
        // Both lambdas read the current property on each call, so later replacement of Analysis or
        // the sequencer reaches the grid without a rebuild.
        analysisContext.DynamicItems = () => this.Analysis;
        analysisContext.DynamicSequencer = () => this.AnalysisContextSequencer;
        analysisContext.UserSettings = this.UserSettingsService.Controls.GetOrCreateUserSetting(this._analysisContextKey);
        // The grid calls back into DetermineCurrentEmptyStateCallback to pick which empty state to
        // show.
        analysisContext.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(this.DetermineCurrentEmptyStateCallback));

        return analysisContext;
    }

    /// <summary>
    /// Checks run in order: missing context or a held state leaves the state unchanged; no read
    /// permission gives Blocked; any narrowing filter or a selected table gives NoResults;
    /// otherwise Empty.
    /// </summary>
    private void DetermineCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
    {
        if (ctx is null || AnalysisFilterDropdownContext is null || ctx.EmptyStatesManager.HoldCurrentState)
        {
            return;
        }

        // Counts filter fields the user has unchecked; it is lazy and is enumerated only by Any
        // below.
        var filtersFromUsersActive = AnalysisFilterDropdownContext.FilterFields
            .Where(x => x.FieldType == NorrorelFilterDropdownFieldType.Filter && x.IsSelected == false);

        if (!this.HasAccessRead)
        {
            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Blocked);
            return;
        }

        // For example, a non-All view name with no grid filters still yields NoResults rather than
        // Empty.
        if (gridFiltersActive || NutrientViewName != BestmixRecipeViewAnalysis.All.Name || filtersFromUsersActive.Any()
            || this.NutrientSelectionTable is not null)
        {
            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
            return;
        }

        ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
    }

    /// <summary>
    /// The three handlers differ only in the field name sent; each requires the cell value to be a
    /// boxed double or null for the cast.
    /// </summary>
    private Task OnTargetEdited(RowCellValue value)
    {
        return SetConstraintValue((AnalysisRow)value.CurrentRow, "Target", (double?)value.CellValue);
    }

    private Task OnMinimumGuaranteedEdited(RowCellValue value)
    {
        return SetConstraintValue((AnalysisRow)value.CurrentRow, "MinimumGuaranteed", (double?)value.CellValue);
    }

    private Task OnMaximumGuaranteedEdited(RowCellValue value)
    {
        return SetConstraintValue((AnalysisRow)value.CurrentRow, "MaximumGuaranteed", (double?)value.CellValue);
    }

    /// <summary>
    /// Sends the row's nutrient id, constraint type name, the field name and the entered visual
    /// value to the entity's SetConstraintValue shared function; the row object itself is not
    /// changed here.
    /// </summary>
    private Task<FunctionResponse> SetConstraintValue(AnalysisRow analysisRow, string fieldName, double? visualValue)
    {
        return ExecuteSharedFunction<IHasNutrientConstraints>(
            Bestmix.Domain.SharedFunctions.SharedFunction.SetConstraintValue,
            this._entity!,
            new Bestmix.Domain.FunctionArguments.HasNutrientConstraints.SetConstraintValueArg(
                analysisRow.NutrientConstraint.NutrientId,
                analysisRow.NutrientConstraint.ConstraintTypeName,
                fieldName,
                visualValue));
    }

    /// <summary>
    /// The dropdown offers the tables the template allows and calls SelectNutrientSelectionTable
    /// when the user picks one.
    /// </summary>
    private async Task<INorrorelFormContext?> BuildNutrientSelectionTableFormContext()
    {
        var possibleNutrientSelectionTables = NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables(
            this._entityTemplate!);

        return await NutrientSelectionTableHelper.CreateNutrientSelectionTableFormContext(this, possibleNutrientSelectionTables, SelectNutrientSelectionTable, false, false);
    }

    /// <summary>
    /// User sorting is cleared so the new sequencer order shows, and the id is persisted, with null
    /// when the table is cleared, before rows are reordered.
    /// </summary>
    private async Task SelectNutrientSelectionTable(ListNutrientSelectionTable? nutrientSelectionTable)
    {
        NutrientSelectionTable = nutrientSelectionTable;
        this.AnalysisContext?.ClearUserSorting?.Invoke();
        this.UserSettingsService.Data.SetValueForKey(this._nstSelectionKey.Name, NutrientSelectionTable?.Id.ToString());

        await ApplyNutrientSelectionTable();
    }

    private async Task ApplyNutrientSelectionTable()
    {
        if (this.NutrientSelectionTable is not null)
        {
            // Loads the full table by id, because the list object carries no nutrient selection
            // values.
            var nutrientSelection = (await this.ApiClient.Get<Domain.DomainObjects.NutrientSelectionTable>(this.NutrientSelectionTable.Id))
                .NutrientSelectionValues;

            // Sequence ids of rows that have constraints or swing values are passed along with the
            // entity's animal type to build the order.
            var nutrientsWithConstraints = GetNutrientsWithConstraintsSequence(this.Analysis!);

            // When the loaded table has no selection values, the sequencer receives a null
            // sequence.
            this.AnalysisContextSequencer =
                new NorrorelSequencer<AnalysisRow, int>(x => x.SequenceId, nutrientSelection?.GetNutrientSequenceForAnimalTypeWithType(((IHasAnimalType)_entity!).AnimalTypeId, nutrientsWithConstraints));
        }
        else
        {
            // With no table selected, rows follow the sequence of all sequenced nutrients.
            AnalysisContextSequencer = new NorrorelSequencer<AnalysisRow, int>(
                x => x.SequenceId,
                await NutrientSelectionTableHelper.GetAllSequencedNutrientSequenceIds());
        }
    }

    /// <summary>
    /// A row counts when its constraint has values regardless of Use, or when either visual swing
    /// bound is set; only its SequenceId is kept.
    /// </summary>
    private List<int> GetNutrientsWithConstraintsSequence(AnalysisRowCollection analysis)
    {
        return analysis.Where(x => x.NutrientConstraint.HasConstraintWithoutApplyUse ||
            x.VisualSwingMinimum.HasValue || x.VisualSwingMaximum.HasValue)
            .Select(x => x.SequenceId).ToList();
    }

    private NorrorelMenuItemCollection BuildAnalysisButtons()
    {
        var menuItemCollection = new NorrorelMenuItemCollection();

        // The filter context is stored before use, since the filter handlers and the empty-state
        // callback read AnalysisFilterDropdownContext.
        this.AnalysisFilterDropdownContext = BuildAnalysisFilterContext();

        var analysisFilterButton = new NorrorelMenuFilterButton(this.AnalysisFilterDropdownContext, null, true);
        // Called once so the button reflects the restored selections from the start.
        analysisFilterButton.Filtercontext.FilterEdited();

        menuItemCollection.Add(analysisFilterButton);

        return menuItemCollection;
    }

    /// <summary>
    /// Builds two groups: the nutrient view and the shown value types. The defaults are All plus
    /// every value type, and the selected values are keyed by the two tokens stored here.
    /// </summary>
    private NorrorelFilterDropdownContext BuildAnalysisFilterContext()
    {
        var filterContext = new NorrorelFilterDropdownContext();

        filterContext.AddEnumFilterCheckFieldsOr(
            BestmixEntityViewFilter.GetAll(),
            BestmixEntityViewFilter.GetByName(this.NutrientViewName),
            BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Nutrient),
            this.OnNutrientViewFilterEdited);

        var allNutrientTypes = BestmixIngredientNutrientValueType.GetAll();

        filterContext.AddEnumFilterCheckFieldsAnd(
            allNutrientTypes,
            SelectedNutrientTypeValues.ToHashSet(),
            BestmixToken.UiLabel_AnalysisFilter,
            this.OnNutrientTypeFilterEdited);

        filterContext.DefaultFilterValues.Add(BestmixEntityViewFilter.All);
        filterContext.DefaultFilterValues.AddRange(allNutrientTypes);

        // The tokens are stored so the filter handlers can index SelectedFilterValues with the
        // same keys.
        this.NutrientViewToken = BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Nutrient);
        this.NutrientTypeToken = BestmixToken.UiLabel_AnalysisFilter;

        filterContext.SelectedFilterValues.Add(this.NutrientViewToken, []);
        filterContext.SelectedFilterValues.Add(this.NutrientTypeToken, []);

        filterContext.SelectedFilterValues[this.NutrientViewToken].Add(NutrientViewName);
        filterContext.SelectedFilterValues[this.NutrientTypeToken].AddRange(SelectedNutrientTypeValues.Select(x => x.Name));

        return filterContext;
    }

    /// <summary>
    /// Nutrients are ordered by id, and each gets one row per ingredient type, so 3 nutrients and 2
    /// types give 6 rows.
    /// </summary>
    private async Task<AnalysisRowCollection> BuildAnalysis()
    {
        var analysis = new AnalysisRowCollection();

        var allNutrients = (await this.ApiClient.GetListObjects<ListNutrient>()).OrderBy(x => x.Id);
        // The unit system is assumed non-null; each nutrient's formatter supplies the unit and
        // decimal count for its rows.
        var unitSystem = new WorkingDataSet(ClientContext).UnitSystem;
        var ingredientTypes = FormulaNutrientConstraintHelper.GetIngredientTypes();

        foreach (var nutrient in allNutrients)
        {
            var formatter = unitSystem!.GetFormatter(nutrient.Id);

            foreach (var type in ingredientTypes)
            {
                NutrientConstraint? nutrientConstraint = _entity!.NutrientConstraints.GetNutrientConstraint(type.Name, nutrient.Id);

                // A missing constraint is replaced by a new one with Use set to true; it lives
                // only on the row and is not added to the entity.
                if (nutrientConstraint is null)
                {
                    nutrientConstraint = new NutrientConstraint { ConstraintTypeName = type.Name, NutrientId = nutrient.Id, Use = true };
                }

                analysis.Add(
                    new AnalysisRow
                    {
                        NutrientId = nutrient.Id,
                        Unit = formatter.WeightBaseUnit,
                        NutrientValueType = type,
                        NutrientConstraint = nutrientConstraint,
                        NumberOfDecimals = formatter.WeightBaseNumberOfDecimals,
                    });
            }
        }

        return analysis;
    }

    /// <summary>
    /// Rebuilds the selected type list from the checked fields, persists it as a JSON array of
    /// names, mirrors it into the dropdown's selections and reapplies the grid filter.
    /// </summary>
    private Task OnNutrientTypeFilterEdited(IList<FilterArgs> arg)
    {
        SelectedNutrientTypeValues.Clear();
        arg.ForEach(x => SelectedNutrientTypeValues.Add(BestmixIngredientNutrientValueType.GetByName(x.FilterFieldName)));

        // notifyControl is false on this write.
        this.UserSettingsService.Data.SetValueForKey(this._showAnalysisValuesKey.Name, SelectedNutrientTypeValues == null ? "" : SelectedNutrientTypeValues.Select(x => x.Name).ToJson(), notifyControl: false);

        AnalysisFilterDropdownContext!.SelectedFilterValues[NutrientTypeToken!].Clear();
        AnalysisFilterDropdownContext!.SelectedFilterValues[NutrientTypeToken!]
            .AddRange(SelectedNutrientTypeValues.Select(x => x.Name));

        // Refreshes the first filter button so its display matches the selections just written.
        AnalysisButtons!.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();

        ApplyNutrientFilter();

        return Task.CompletedTask;
    }

    /// <summary>
    /// Persists the chosen view name and mirrors it as the only selected value of the view group
    /// before refreshing the button and grid filter.
    /// </summary>
    private Task OnNutrientViewFilterEdited(FilterArgs arg)
    {
        NutrientViewName = arg.FilterFieldName;
        this.UserSettingsService.Data.SetValueForKey(this._nutrientViewKey.Name, NutrientViewName);

        AnalysisFilterDropdownContext!.SelectedFilterValues[NutrientViewToken!].Clear();
        AnalysisFilterDropdownContext!.SelectedFilterValues[NutrientViewToken!].Add(NutrientViewName);

        AnalysisButtons!.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();

        ApplyNutrientFilter();

        return Task.CompletedTask;
    }

    /// <summary>
    /// Builds two sub-filters and joins them with And; it does nothing until AnalysisContext
    /// exists.
    /// </summary>
    private void ApplyNutrientFilter()
    {
        if (AnalysisContext != null)
        {
            var filterNutrientView = new NorrorelFilter<AnalysisRow>();

            // Only the WithValues view adds conditions; for any other view, this sub-filter stays
            // without fields.
            if (NutrientViewName == BestmixEntityViewFilter.WithValues.Name)
            {
                filterNutrientView.AddFilterField(NorrorelBooleanOperator.Or, x => x.NutrientConstraint.VisualTarget, NorrorelFilterOperator.Ne, true);
                filterNutrientView.AddFilterField(NorrorelBooleanOperator.Or, x => x.NutrientConstraint.VisualMinimumGuaranteed, NorrorelFilterOperator.Ne, true);
                filterNutrientView.AddFilterField(NorrorelBooleanOperator.Or, x => x.NutrientConstraint.VisualMaximumGuaranteed, NorrorelFilterOperator.Ne, true);
            }

            // The dry matter row is added only when the view filter has conditions, so it stays
            // visible under WithValues.
            if (filterNutrientView.FilterFields.Any())
            {
                filterNutrientView.AddFilterField(NorrorelBooleanOperator.Or, x => x.NutrientConstraint.NutrientId, NorrorelFilterOperator.Eq, DryMatterId);
            }

            var filterNutrientType = new NorrorelFilter<AnalysisRow>();

            // Each selected type adds an Or on the constraint type name: with types A and B, a row
            // passes when its type is A or B, or its nutrient is dry matter.
            if (SelectedNutrientTypeValues != null && SelectedNutrientTypeValues.Any())
            {
                foreach (var value in SelectedNutrientTypeValues)
                {
                    filterNutrientType.AddFilterField(NorrorelBooleanOperator.Or, x => x.NutrientConstraint.ConstraintTypeName, NorrorelFilterOperator.Eq, value.Name);
                }
            }

            // Added even with no types selected, so then only dry matter rows pass this
            // sub-filter.
            filterNutrientType.AddFilterField(NorrorelBooleanOperator.Or, x => x.NutrientConstraint.NutrientId, NorrorelFilterOperator.Eq, DryMatterId);

            AnalysisContext.FixedFilter = new NorrorelFilter<AnalysisRow>(NorrorelBooleanOperator.And, [filterNutrientView, filterNutrientType]);
        }
    }

    private void GetFiltersFromUserSettings()
    {
        // A null stored value keeps the current view name.
        var nutrientViewName = this.UserSettingsService.Data.GetValueForKey(this._nutrientViewKey.Name);

        if (nutrientViewName != null)
        {
            this.NutrientViewName = nutrientViewName;
        }

        var filters = this.UserSettingsService.Data
            .GetValueForKey(this._showAnalysisValuesKey.Name);

        // A stored JSON list of names is mapped back to value types; a missing or blank value
        // selects all types.
        if (!string.IsNullOrWhiteSpace(filters))
        {
            List<BestmixIngredientNutrientValueType> items = [.. filters.FromJson<List<string>>()!.Select(BestmixIngredientNutrientValueType.GetByName)];

            this.SelectedNutrientTypeValues = items!;
        }
        else
        {
            this.SelectedNutrientTypeValues = BestmixIngredientNutrientValueType.GetAll();
        }
    }

    /// <summary>
    /// Restores the table from user settings: with a stored id, the helper resolves the selection
    /// on this instance and ordering is applied. Without one, a table already set is persisted.
    /// </summary>
    private async Task GetNutrientSelectionTableFromUserSettings()
    {
        var possibleNutrientSelectionTables = NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables(
            this._entityTemplate!);
        var selectedNutrientSelectionTableId = this.UserSettingsService.Data.GetValueForKey(this._nstSelectionKey.Name);

        if (selectedNutrientSelectionTableId is not null)
        {
            await NutrientSelectionTableHelper.SetSelectedNutrientSelectionTable(this, possibleNutrientSelectionTables, this._nstSelectionKey);
            // Runs even if the helper resolves no table, which leaves the all-nutrients order in
            // place.
            await this.ApplyNutrientSelectionTable();
        }

        // Only when nothing was stored does the current table's id get written, so a stored choice
        // is never overwritten here.
        if (selectedNutrientSelectionTableId is null && this.NutrientSelectionTable is not null)
        {
            this.UserSettingsService.Data.SetValueForKey(this._nstSelectionKey.Name, this.NutrientSelectionTable?.Id.ToString());
        }
    }
}
