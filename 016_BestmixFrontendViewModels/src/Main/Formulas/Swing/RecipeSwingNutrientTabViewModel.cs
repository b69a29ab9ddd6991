/*
 * Drives the nutrients tab of recipe swing editing. It builds one grid row per nutrient, taken
 * from the selected nutrient selection table or, when none is selected, from all nutrients. Each
 * row is filled with the recipe's swing deviations and the swing helper's references and
 * constraints. Grid edits to deviations are written back to the recipe, constraints are
 * recalculated and the controller is notified. A SwingConstraintsChanged message only refreshes
 * references and constraints on the existing rows, while opening a recipe, activating the tab or
 * choosing a selection table rebuilds the rows. The chosen swing filter and selection table are
 * kept in user settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.Blobs.Swing.Deviations;
using Bestmix.Domain.Blobs.Swing.References;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Helpers.Swing;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.Swing;

public sealed class RecipeSwingNutrientTabViewModel : ViewModelBase, IHandle<RecipeSwingHelper.SwingConstraintsChanged>, IHasNutrientSelectionTable
{
    private readonly RecipeSwingHelper                         _swingHelper;
    private readonly RecipeSwingVisualValueHelper              _swingVisualValueHelper;
    private readonly IFormulaCompositionController             _controller;
    /// <summary>
    /// Fixed at construction; decides whether CreateSwingNutrientsContext adds the reference value
    /// column.
    /// </summary>
    private readonly bool                                      _showReference;
    /// <summary>
    /// Current swing filter name: loaded from user settings in the constructor, replaced by
    /// OnSwingFilterEdited, and reapplied at the end of every RebuildRows.
    /// </summary>
    private          string                                    _swingFilterName;
    /// <summary>
    /// Key into the dropdown's SelectedFilterValues; it is set in BuildSwingFilterButton, and
    /// OnSwingFilterEdited looks its set up by this key.
    /// </summary>
    private          NorrorelEnum                                 _swingFilterNameToken;
    /// <summary>
    /// Null until OnAfterEntityOpen; OnActivated skips the rebuild while it is null because
    /// RebuildRows reads its deviations and animal type.
    /// </summary>
    private          Recipe                                    _recipe;
    /// <summary>
    /// Replaced as a whole list by RebuildRows; the map methods then mutate the rows of that list
    /// in place.
    /// </summary>
    private          List<SwingNutrientRow>                    _nutrientRows;
    private          NorrorelMenuItemCollection                   _filterButtons;
    private          NorrorelFilterDropdownContext                _swingFilterDropdownContext;
    private          INorrorelFormContext                         _nutrientSelectionTableFormContext;
    private          ListNutrientSelectionTable                _nutrientSelectionTable;
    private          bool                                      _mandatoryNst;

    /// <summary>
    /// Created once in the constructor; its DynamicItems delegate returns whatever list
    /// NutrientRows holds at the time.
    /// </summary>
    public NorrorelGridContext<SwingNutrientRow> SwingNutrientContext { get; }

    public List<SwingNutrientRow> NutrientRows
    {
        get => _nutrientRows;
        private set
        {
            // List<T> compares by reference here, so assigning a new list with the same contents
            // still raises the notification.
            if (Equals(_nutrientRows, value))
            {
                return;
            }

            _nutrientRows = value;
            OnPropertyChanged(nameof(NutrientRows));
        }
    }

    public NorrorelMenuItemCollection FilterButtons
    {
        get => _filterButtons;
        set
        {
            if (Equals(_filterButtons, value))
            {
                return;
            }

            _filterButtons = value;
            OnPropertyChanged(nameof(FilterButtons));
        }
    }

    private NorrorelFilterDropdownContext SwingFilterDropdownContext
    {
        get => _swingFilterDropdownContext;
        set
        {
            if (Equals(_swingFilterDropdownContext, value))
            {
                return;
            }

            _swingFilterDropdownContext = value;
            OnPropertyChanged(nameof(SwingFilterDropdownContext));
        }
    }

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
            OnPropertyChanged(nameof(NutrientSelectionTableFormContext));
        }
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Nutrients;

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

    /// <summary>
    /// Loaded from the controller's template in OnInitialized.
    /// </summary>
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
            OnPropertyChanged(nameof(MandatoryNST));
        }
    }

    public RecipeSwingNutrientTabViewModel(FormulaEditController controller,
        RecipeSwingHelper swingHelper,
        RecipeSwingVisualValueHelper swingVisualValueHelper)
    {
        // Subscribing on the UI thread means HandleAsync touches the grid-bound rows on that
        // thread.
        EventAggregator.SubscribeOnUIThread(this);

        _controller                = controller;
        _swingHelper               = swingHelper;
        _swingVisualValueHelper    = swingVisualValueHelper;
        // The reference column is shown for every swing basis except ToughestConstraint.
        _showReference             = new WorkingDataSet(ClientContext).SwingBasedOnTypeName != BestmixSwingBasedOnType.ToughestConstraint.Name;
        // Falls back to the All filter when no value has been stored yet.
        _swingFilterName           = GetDataFromUserSettings(BestmixUserSettingCategory.Recipe,
            UserSettingKey.UserSettingsRecipe_RecipeSwingNutrientFilter.Name) ?? BestmixSwingFilter.All.Name;
        SwingNutrientContext       = CreateSwingNutrientsContext();
        BuildSwingFilterButton(_swingFilterName);
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // Read after the base initialization has completed.
        MandatoryNST = _controller.GetTemplateMandatoryNST();
    }

    /// <summary>
    /// Resolves the stored table key against the tables the controller currently allows, so
    /// NutrientSelectionTable ends up as one of those resolved entries.
    /// </summary>
    private async Task SetNutrientSelectionTableFromUserSettings()
    {
        var formulaNstKey = _controller.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsFormula_NutrientSelectionTable);
        var possibleNst   = _controller.GetPossibleNutrientSelectionTables();

        var possibleNstValue = await NutrientSelectionTableHelper.GetNutrientSelectionTables(this, possibleNst);

        NutrientSelectionTable =
            NutrientSelectionTableHelper.GetNutrientSelectionTableFromUserSettings(formulaNstKey, possibleNstValue);
    }

    /// <summary>
    /// Callback given to the selection table form context in OnAfterEntityOpen. The choice is
    /// stored as its Id, so a null table stores null. The table is then read back from user
    /// settings before the rows are rebuilt.
    /// </summary>
    private async Task SelectNutrientSelectionTable(ListNutrientSelectionTable nutrientSelectionTable)
    {
        NutrientSelectionTable = nutrientSelectionTable;
        // User sorting is cleared because the row set is about to change; both the context and the
        // delegate may be null.
        SwingNutrientContext?.ClearUserSorting?.Invoke();

        var userSettingKey = _controller.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsFormula_NutrientSelectionTable);
        UserSettingsService.Data.SetValueForKey(userSettingKey.Name, nutrientSelectionTable?.Id.ToString());

        await SetNutrientSelectionTableFromUserSettings();
        await RebuildRows();
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();

        // No recipe has been opened yet, so there is nothing to build rows from.
        if (_recipe is null)
        {
            return;
        }
        await SetNutrientSelectionTableFromUserSettings();
        await RebuildRows();
    }

    /// <summary>
    /// Stores the recipe, refreshes the swing helper and builds the selection table form context.
    /// Rows are rebuilt here only when the tab is active; otherwise OnActivated rebuilds them
    /// later.
    /// </summary>
    public async Task OnAfterEntityOpen(Recipe recipe)
    {
        _recipe = recipe;

        // Refreshed before any swing data is fetched for the newly opened recipe.
        _swingHelper.Refresh();

        var possibleNst = _controller.GetPossibleNutrientSelectionTables();

        NutrientSelectionTableFormContext = await NutrientSelectionTableHelper.CreateNutrientSelectionTableFormContext(this,
            possibleNst, SelectNutrientSelectionTable);
        if (!IsActive)
        {
            return;
        }

        await RebuildRows();
    }

    public async Task HandleAsync(RecipeSwingHelper.SwingConstraintsChanged message, CancellationToken cancellationToken)
    {
        // An inactive tab ignores the message; its next OnActivated performs a full rebuild that
        // reads the current data anyway.
        if (!IsActive)
        {
            return;
        }

        await UpdateReferencesAndConstraints();
    }

    /// <summary>
    /// Updates the reference and constraint values on the current rows without rebuilding them, so
    /// deviations, row order and the filter stay as they are.
    /// </summary>
    private async Task UpdateReferencesAndConstraints()
    {
        var references  = await _swingHelper.GetSwingReferences();
        var constraints = await _swingHelper.GetSwingConstraints();

        MapReferencesToNutrientRows(references, NutrientRows);
        MapConstraintsToNutrientRows(constraints, NutrientRows);

        // Only when the formula was opened as a Multiblend main recipe are the fetched nutrient
        // constraints also copied onto the recipe, with the factory supplying an empty list.
        if (_swingHelper.FormulaOpenFrom.IsAnyOf(FormulaOpenedFrom.Multiblend_MainRecipe))
        {
            _recipe.SwingConstraints.NutrientConstraints = RecipeSwingHelper.CopySwingCollection(
                constraints.NutrientConstraints,
                _recipe.SwingConstraints.NutrientConstraints,
                () => new List<SwingNutrientConstraint>());
        }
    }

    /// <summary>
    /// Fetches references, constraints and the recipe's deviations first. It then builds a fresh
    /// row list, maps the three data sets onto it and reapplies the current filter.
    /// </summary>
    private async Task RebuildRows()
    {
        var references = await _swingHelper.GetSwingReferences();
        var constraints = await _swingHelper.GetSwingConstraints();
        var deviations = await _swingHelper.GetSwingDeviations(_recipe);

        // With a selected table, rows follow that table's nutrient sequence; without one, a row is
        // created for every nutrient in the list.
        var nutrientId = NutrientSelectionTable?.Id;

        if (!(nutrientId is null))
        {
            // Keyed by nutrient Id; ToDictionary throws if two list entries share an Id.
            var nutrientsDict = (await ApiClient.GetListObjects<ListNutrient>()).ToDictionary(x => x.Id);
            
            var nutrientSelectionTable =
                await ApplicationServices.SharedBusinessServices.DomainObjectCache
                    .Cache<NutrientSelectionTable>(nutrientId.Value);

            // Nutrient ids whose deviation differs from the default are passed along with the
            // recipe's animal type when the sequence is taken; a null deviation set yields an
            // empty array.
            var nutrientIdsWithDeviation = deviations?.NutrientDeviations?.Where(x => !x.SwingDeviation.IsDefaultValue())
                .Select(x => x.NutrientId) ?? Array.Empty<int>();
            
            NutrientRows = nutrientSelectionTable.NutrientSelectionValues
                .GetNutrientSequenceForAnimalTypeWithTypeOnProduct(_recipe.AnimalTypeId, nutrientIdsWithDeviation)
                .Where(nutrientId => nutrientsDict.ContainsKey(nutrientId))
                .Select(nutrientId =>
                {
                    var nutrient = nutrientsDict[nutrientId];
                    // Decimals and unit come per nutrient from the visual value helper and are
                    // fixed on the row at creation.
                    var (decimals, unit) = _swingVisualValueHelper.GetNutrientDecimalsAndUnit(nutrient.Id);
                    return new SwingNutrientRow(nutrient, decimals, unit.DescriptionOrNoDescription);
                }).ToList();
        }
        else
        {
            var allNutrients = await ApiClient.GetListObjects<ListNutrient>();

            NutrientRows = new List<SwingNutrientRow>(allNutrients.Select(nutrient =>
            {
                var (decimals, unit) = _swingVisualValueHelper.GetNutrientDecimalsAndUnit(nutrient.Id);

                return new SwingNutrientRow(nutrient, decimals, unit.DescriptionOrNoDescription);
            }));
        }
        // Each map sets different row properties, so their order does not matter; the filter is
        // applied once all values are in place.
        MapDeviationsToNutrientRows(deviations?.NutrientDeviations, NutrientRows);
        MapReferencesToNutrientRows(references, NutrientRows);
        MapConstraintsToNutrientRows(constraints, NutrientRows);
        ApplyFilterSwingNutrientRow(_swingFilterName);
    }

    /// <summary>
    /// Builds the grid columns. When swing comes from the animal type, the lower, upper and type
    /// columns get no change callback, and lower and upper are read-only. Otherwise editing any of
    /// them calls back into this class. The Active checkbox is always editable and always calls
    /// SwingDeviationChanged.
    /// </summary>
    private NorrorelGridContext<SwingNutrientRow> CreateSwingNutrientsContext()
    {
        var context = new NorrorelGridContext<SwingNutrientRow>();

        var referenceKey = FormulaCompositionGridFieldKey.SwingReference;
        context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.DescriptionText);
        context.AddFieldLabel(BestmixToken.Field_Unit, x => x.UnitDescription);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.Type);

        if (_swingHelper.SwingFromAnimalType)
        {
            context.AddFieldNumeric(BestmixToken.Field_SwingLowerDeviation, x => x.VisualLower, isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals);
            context.AddFieldNumeric(BestmixToken.Field_SwingUpperDeviation, x => x.VisualUpper, isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals);
            context.AddFieldEnumLookup(BestmixToken.Field_SwingDeviationType, x => x.SwingDeviationType,
                BestmixSwingDeviationType.GetAll());
        }
        else
        {
            context.AddFieldNumeric(BestmixToken.Field_SwingLowerDeviation, x => x.VisualLower, true, x => x.NumberOfDecimals,
                SwingDeviationChanged);
            context.AddFieldNumeric(BestmixToken.Field_SwingUpperDeviation, x => x.VisualUpper, true, x => x.NumberOfDecimals,
                SwingDeviationChanged);
            context.AddFieldEnumLookup(BestmixToken.Field_SwingDeviationType, x => x.SwingDeviationType,
                BestmixSwingDeviationType.GetAll(), SwingDeviationTypeChanged);
        }

        if (_showReference)
        {
            // The reference column gets the SwingReference key, so it can be addressed by that
            // key.
            context.AddFieldNumeric(BestmixToken.Field_ReferenceValue, x => x.VisualReferenceValue, isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals)
                .Key = referenceKey;
        }

        context.AddFieldNumeric(BestmixToken.Field_SwingMin, x => x.VisualSwingMinimum, isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals);
        context.AddFieldNumeric(BestmixToken.Field_SwingMax, x => x.VisualSwingMaximum, isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals);
        context.AddFieldCheckBox(BestmixToken.Field_Active, x => x.Active, true, SwingDeviationChanged);

        // A delegate rather than a list, so the grid reads whichever list RebuildRows assigned
        // last.
        context.DynamicItems = () => NutrientRows;
        context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey
            .Recipe_Swing_NutrientGrid);
        return context;
    }

    /// <summary>
    /// Builds a dropdown with one enum filter over all swing filter values, defaulting to All. The
    /// given name is preselected under the token key, and the dropdown is wrapped in a single
    /// filter button that becomes the only entry in FilterButtons.
    /// </summary>
    private void BuildSwingFilterButton(string swingFilterName)
    {
        var buttons      = new NorrorelMenuItemCollection();
        var dropdownList = new NorrorelFilterDropdownContext();

        dropdownList.AddEnumFilterCheckFieldsOr(BestmixSwingFilter.GetAll(), BestmixSwingFilter.GetByName(swingFilterName),
            BestmixToken.UiLabel_EntityView.WithParams(BestmixToken.UiLabel_Nutrient), OnSwingFilterEdited);

        dropdownList.DefaultFilterValues.Add(BestmixSwingFilter.All);

        _swingFilterNameToken = BestmixToken.UiLabel_EntityView.WithParams(BestmixToken.UiLabel_Nutrient);
        // The set is created before the name is added, so the token key exists when
        // OnSwingFilterEdited clears and refills it.
        dropdownList.SelectedFilterValues.Add(_swingFilterNameToken, new HashSet<string>());
        dropdownList.SelectedFilterValues[_swingFilterNameToken].Add(swingFilterName);

        SwingFilterDropdownContext = dropdownList;

        var filterButton = new NorrorelMenuFilterButton(SwingFilterDropdownContext, null);

        filterButton.Filtercontext.FilterEdited();

        buttons.Add(filterButton);

        FilterButtons = buttons;
    }

    /// <summary>
    /// Builds the full key from category and key name and reads the stored string, which may be
    /// null.
    /// </summary>
    private string GetDataFromUserSettings(NorrorelUserSettingCategory userSettingCategory, string userSettingKey)
    {
        var key = NorrorelUserSettingKey.GetOrCreateKey(userSettingCategory, userSettingKey);

        return UserSettingsService.Data.GetValueForKey(key.Name);
    }

    private void SetDataInUserSettings(NorrorelUserSettingCategory userSettingCategory, string userSettingKey, string dataToSave)
    {
        var key = NorrorelUserSettingKey.GetOrCreateKey(userSettingCategory, userSettingKey);

        UserSettingsService.Data.SetValueForKey(key.Name, dataToSave);
    }

    /// <summary>
    /// Runs when the user picks a filter. The choice is persisted, applied to the grid and made the
    /// only selected value, and the button's context is then notified.
    /// </summary>
    private Task OnSwingFilterEdited(FilterArgs arg)
    {
        _swingFilterName = arg.FilterFieldName;
        SetDataInUserSettings(BestmixUserSettingCategory.Recipe, UserSettingKey.UserSettingsRecipe_RecipeSwingNutrientFilter.Name,
            _swingFilterName);

        ApplyFilterSwingNutrientRow(_swingFilterName);

        // Clearing before adding keeps exactly one filter value selected.
        SwingFilterDropdownContext.SelectedFilterValues[_swingFilterNameToken].Clear();
        SwingFilterDropdownContext.SelectedFilterValues[_swingFilterNameToken].Add(_swingFilterName);

        // First() relies on BuildSwingFilterButton having added exactly one filter button.
        FilterButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();

        return Task.CompletedTask;
    }

    /// <summary>
    /// WithConstraints keeps only rows whose visual minimum and maximum are both non-null. Any
    /// other name leaves the filter empty, so every row is shown.
    /// </summary>
    private void ApplyFilterSwingNutrientRow(string swingFilterName)
    {
        var filter = new Norrorel.Framework.DynamicQueries.NorrorelFilter<SwingNutrientRow>();
        if (swingFilterName == BestmixSwingFilter.WithConstraints.Name)
        {
            filter.AddFilterField(Norrorel.Framework.DynamicQueries.NorrorelBooleanOperator.AND, x => x.VisualSwingMinimum, Norrorel.Framework.DynamicQueries.NorrorelFilterOperator.IsNotNull );
            filter.AddFilterField(Norrorel.Framework.DynamicQueries.NorrorelBooleanOperator.AND, x => x.VisualSwingMaximum, Norrorel.Framework.DynamicQueries.NorrorelFilterOperator.IsNotNull );
        }
        SwingNutrientContext.FixedFilter = filter;
    }

    private void MapDeviationsToNutrientRows(
        IReadOnlyCollection<SwingNutrientDeviation> nutrientDeviations,
        List<SwingNutrientRow> nutrientRows)
    {
        // A null collection becomes an empty dictionary; ToDictionary throws if a nutrient id
        // appears twice.
        var deviationDict = (nutrientDeviations ?? new List<SwingNutrientDeviation>())
            .ToDictionary(x => x.NutrientId, x => x.SwingDeviation);

        foreach (var row in nutrientRows)
        {
            // A row with no stored deviation shows the default deviation's values.
            var deviation = deviationDict.GetValueForKey(row.Nutrient.Id) ?? SwingDeviation.CreateDefault();

            row.Active                = deviation.Active;
            row.SwingDeviationTypeName = deviation.SwingDeviationTypeName;
            // Stored bounds are converted into display values according to the deviation type and
            // the nutrient.
            row.VisualLower           = _swingVisualValueHelper.MapToNutrientVisualUpperLower(
                deviation.SwingDeviationTypeName, deviation.Lower, row.Nutrient.Id);
            row.VisualUpper = _swingVisualValueHelper.MapToNutrientVisualUpperLower(
                deviation.SwingDeviationTypeName, deviation.Upper, row.Nutrient.Id);
        }
    }

    /// <summary>
    /// Write-back order matters: the rows are copied into the recipe first, so the recipe passed to
    /// CalculateConstraints already carries the edit, and the controller is notified last.
    /// </summary>
    private Task SwingDeviationChanged(RowCellValue arg)
    {
        MapRowsToNutrientDeviations();
        _swingHelper.CalculateConstraints(_recipe);
        _controller.OnMaterialConstraintEdited(_recipe, SingleFormulaChanges.SwingDeviations);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Same sequence as SwingDeviationChanged, triggered by a change of deviation type.
    /// </summary>
    private Task SwingDeviationTypeChanged(SwingNutrientRow arg, BestmixSwingDeviationType arg2)
    {
        MapRowsToNutrientDeviations();
        _swingHelper.CalculateConstraints(_recipe);
        _controller.OnMaterialConstraintEdited(_recipe, SingleFormulaChanges.SwingDeviations);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Rebuilds the recipe's collection from all current rows and drops every default-valued
    /// deviation, so only non-default deviations are stored.
    /// </summary>
    private void MapRowsToNutrientDeviations()
    {
        var nutrientDeviations = NutrientRows
            .Select(MapNutrientRowToDeviation)
            .Where(x => !x.SwingDeviation.IsDefaultValue());

        _recipe.SwingNutrientDeviations = new SwingNutrientDeviationCollection(nutrientDeviations);
    }

    /// <summary>
    /// Reuses the recipe's existing entry for the nutrient and mutates its deviation in place, or
    /// starts from a new default when none exists. Active is always copied.
    /// </summary>
    private SwingNutrientDeviation MapNutrientRowToDeviation(SwingNutrientRow row)
    {
        var nutrientId = row.Nutrient.Id;
        var result = _recipe.SwingNutrientDeviations?.Find(nutrientId);
        if (result is null)
        {
            result = new SwingNutrientDeviation
            {
                NutrientId     = nutrientId,
                SwingDeviation = SwingDeviation.CreateDefault()
            };
        }
        
        var deviation = result.SwingDeviation;
        deviation.Active = row.Active;

        // When swing comes from the animal type, the grid does not report type or bound edits, so
        // the existing type and bounds are kept.
        if (!_swingHelper.SwingFromAnimalType)
        {
            deviation.SwingDeviationTypeName = row.SwingDeviationTypeName;

            // The visual value is converted back to the stored form using the row's current
            // deviation type.
            deviation.Lower = _swingVisualValueHelper.MapFromNutrientVisualLowerUpper(
                deviation.SwingDeviationTypeName, row.VisualLower, row.Nutrient.Id);

            deviation.Upper = _swingVisualValueHelper.MapFromNutrientVisualLowerUpper(
                deviation.SwingDeviationTypeName, row.VisualUpper, row.Nutrient.Id);
        }
        return result;
    }

    /// <summary>
    /// Rows without a matching reference receive the helper's mapping of a null reference value.
    /// </summary>
    private void MapReferencesToNutrientRows(SwingReferences swingReferences, List<SwingNutrientRow> nutrientRows)
    {
        // Duplicate nutrient ids among the references make ToDictionary throw.
        var referenceDict = swingReferences.NutrientReferences
            .ToDictionary(x => x.NutrientId);

        foreach (var row in nutrientRows)
        {
            var reference = referenceDict.GetValueForKey(row.Nutrient.Id);

            row.VisualReferenceValue =
                _swingVisualValueHelper.MapToNutrientVisualAbsolute(reference?.SwingReference?.ReferenceValue, row.Nutrient.Id);
        }
    }

    /// <summary>
    /// A row without a matching constraint receives the mapped value of null for both minimum and
    /// maximum. These are the values the WithConstraints filter tests for non-null.
    /// </summary>
    private void MapConstraintsToNutrientRows(SwingConstraints swingConstraints, List<SwingNutrientRow> nutrientRows)
    {
        var constraintDict = swingConstraints.NutrientConstraints
            .ToDictionary(x => x.NutrientId);

        foreach (var row in nutrientRows)
        {
            var constraint = constraintDict.GetValueForKey(row.Nutrient.Id);

            row.VisualSwingMinimum =
                _swingVisualValueHelper.MapToNutrientVisualAbsolute(constraint?.Minimum, row.Nutrient.Id);
            row.VisualSwingMaximum =
                _swingVisualValueHelper.MapToNutrientVisualAbsolute(constraint?.Maximum, row.Nutrient.Id);
        }
    }
}
