/*
 * Shows and edits swing deviations in a grid, one row for each of a recipe's external material
 * constraints of the Sum subtype. Rows are rebuilt when an entity is opened while the tab is
 * active, or when the tab is activated with a recipe set. Each rebuild fills deviation values,
 * reference values and swing minimum and maximum from RecipeSwingHelper, then reapplies the
 * filter. Grid edits are written back to the recipe as deviations, constraints are recalculated,
 * and the edit controller is notified. A SwingConstraintsChanged message refreshes only the
 * reference and minimum/maximum columns of the existing rows, and the chosen filter is read from
 * and saved to user settings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Helpers.Swing;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.Swing;

public sealed class RecipeSwingExternalMaterialTabViewModel :
    ViewModelBase,
    Caliburn.Micro.IHandle<RecipeSwingHelper.SwingConstraintsChanged>
{
    private readonly RecipeSwingHelper _swingHelper;
    private readonly RecipeSwingVisualValueHelper _swingVisualValueHelper;
    private readonly IFormulaCompositionController _controller;

    /// <summary>
    /// Set once in the constructor and true unless the working data set bases swing on the toughest
    /// constraint. It decides whether the grid gets a reference column at all.
    /// </summary>
    private readonly bool _showReference;

    // Filter
    private string _swingFilterName;
    /// <summary>
    /// Key token under which the dropdown keeps the selected filter name. BuildSwingFilterButton
    /// sets it and OnSwingFilterEdited reuses it, so both address the same entry.
    /// </summary>
    private NorrorelEnum _swingFilterNameToken;

    /// <summary>
    /// Null until OnAfterEntityOpen runs, and OnActivated skips rebuilding while it is still null.
    /// </summary>
    private Recipe _recipe;

    private List<SwingExternalMaterialRow> _externalMaterialRows;
    private NorrorelMenuItemCollection _filterButtons;

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_IngredientsSum;

    public NorrorelGridContext<SwingExternalMaterialRow> SwingExternalMaterialsContext { get; }

    /// <summary>
    /// Each rebuild replaces the whole list. The grid reads it through the DynamicItems delegate,
    /// so the change notification from this setter is what brings a new list on screen.
    /// </summary>
    public List<SwingExternalMaterialRow> ExternalMaterialRows
    {
        get => _externalMaterialRows;
        set
        {
            if (Equals(_externalMaterialRows, value)) return;
            _externalMaterialRows = value;
            OnPropertyChanged(nameof(ExternalMaterialRows));
        }
    }

    public NorrorelMenuItemCollection FilterButtons
    {
        get => _filterButtons;
        set
        {
            if (Equals(_filterButtons, value)) return;
            _filterButtons = value;
            OnPropertyChanged(nameof(FilterButtons));
        }
    }

    private NorrorelFilterDropdownContext _swingFilterDropdownContext;
    private NorrorelFilterDropdownContext SwingFilterDropdownContext
    {
        get => _swingFilterDropdownContext;
        set
        {
            if (Equals(_swingFilterDropdownContext, value)) return;
            _swingFilterDropdownContext = value;
            OnPropertyChanged(nameof(SwingFilterDropdownContext));
        }
    }

    public RecipeSwingExternalMaterialTabViewModel(
        FormulaEditController controller,
        RecipeSwingHelper swingHelper,
        RecipeSwingVisualValueHelper swingVisualValueHelper)
    {
        // Handlers for SwingConstraintsChanged run on the UI thread, so HandleAsync can update row
        // values that the grid displays.
        Caliburn.Micro.EventAggregatorExtensions.SubscribeOnUIThread(EventAggregator, this);
        _controller = controller;
        _swingHelper = swingHelper;
        _swingVisualValueHelper = swingVisualValueHelper;
        _showReference = new WorkingDataSet(ClientContext).SwingBasedOnTypeName != BestmixSwingBasedOnType.ToughestConstraint.Name;

        // Falls back to the All filter when user settings return null for this key.
        _swingFilterName = GetDataFromUserSettings(
            BestmixUserSettingCategory.Recipe,
            UserSettingKey.UserSettingsRecipe_RecipeSwingExternalMaterialFilter.Name)
            ?? BestmixSwingFilter.All.Name;

        SwingExternalMaterialsContext = CreateSwingExternalMaterialsContext();
        BuildSwingFilterButton();
    }

    public override async Task OnActivated()
    {
        if (_recipe == null) return;
        await RebuildRows();
    }

    public async Task OnAfterEntityOpen(
        Recipe recipe)
    {
        // Refresh runs even when the tab is hidden, so the helper follows the new recipe. Rows are
        // rebuilt here only if the tab is active; otherwise the next OnActivated rebuilds them.
        _recipe = recipe;
        _swingHelper.Refresh();

        if (!IsActive) return;

        await RebuildRows();
    }

    public async Task HandleAsync(
        RecipeSwingHelper.SwingConstraintsChanged message,
        CancellationToken cancellationToken)
    {
        if (!IsActive) return;
        // Does not rebuild rows, so Active, type, lower and upper keep their current grid values
        // and only reference and minimum/maximum change.
        await UpdateReferencesAndConstraints();
    }

    private async Task UpdateReferencesAndConstraints()
    {
        var swingReferences = await _swingHelper.GetSwingReferences();
        var swingConstraints = await _swingHelper.GetSwingConstraints();

        MapReferencesToExternalMaterialRows(swingReferences);
        MapConstraintsToMaterialRows(swingConstraints);

        // Only when the formula was opened as a multiblend main recipe, the freshly fetched
        // external material constraints are also copied into the recipe's own SwingConstraints.
        // The factory supplies an empty list when a target collection has to be created.
        if (_swingHelper.FormulaOpenFrom.IsAnyOf(FormulaOpenedFrom.Multiblend_MainRecipe))
        {
            _recipe.SwingConstraints.ExternalMaterialConstraints = RecipeSwingHelper.CopySwingCollection(
                swingConstraints.ExternalMaterialConstraints,
                _recipe.SwingConstraints.ExternalMaterialConstraints,
                () => new List<Bestmix.Domain.Blobs.Swing.Constraints.SwingExternalMaterialConstraint>());
        }
    }

    private async Task RebuildRows()
    {
        var swingReferences = await _swingHelper.GetSwingReferences();
        var swingConstraints = await _swingHelper.GetSwingConstraints();

        // Only constraints whose external constraint has the Sum subtype get a row. Each row
        // starts from the constraint id, and all swing values are filled in by the mapping calls
        // below.
        ExternalMaterialRows = _recipe.ExternalMaterialConstraints
            .Where(x => x.ExternalConstraint.DomainSubTypeName == BestmixExternalMaterialConstraintType.Sum.Name)
            .Select(x => new SwingExternalMaterialRow(x.Id))
            .ToList();

        // Apply deviations
        var swingDeviations = await _swingHelper.GetSwingDeviations(_recipe);
        // A null result becomes an empty collection inside the mapping method, so every row then
        // gets the default deviation values.
        MapDeviationsToExternalMaterialRows(swingDeviations?.ExternalMaterialDeviations);
        MapReferencesToExternalMaterialRows(swingReferences);
        MapConstraintsToMaterialRows(swingConstraints);
        // Runs after minimum and maximum are filled, because the with-constraints filter tests
        // exactly those two values.
        ApplyFilterSwingExternalMaterialRow(_swingFilterName);
    }

    private NorrorelGridContext<SwingExternalMaterialRow> CreateSwingExternalMaterialsContext()
    {
        // The same decimal count is used for every numeric column in the grid.
        var materialDecimals = _swingVisualValueHelper.GetMaterialDecimals();
        var swingReferenceKey = FormulaCompositionGridFieldKey.SwingReference;

        NorrorelGridContext<SwingExternalMaterialRow> swingDeviationsContext = new()
        {
            ShowAutoFilterRow = false
        };

        swingDeviationsContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.ExternalConstraint.Code);
        swingDeviationsContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.ExternalConstraint.DescriptionText);

        // In animal-type mode lower, upper and type columns get no change callback, so edits there
        // never reach the recipe. MapExternalMaterialRowToDeviation likewise copies only Active in
        // this mode.
        if (_swingHelper.SwingFromAnimalType)
        {
            swingDeviationsContext
                .AddFieldNumeric(
                    BestmixToken.Field_SwingLowerDeviation, x => x.VisualLower, false,
                    numberOfDecimals: materialDecimals);
            swingDeviationsContext
                .AddFieldNumeric(
                    BestmixToken.Field_SwingUpperDeviation, x => x.VisualUpper, false,
                    numberOfDecimals: materialDecimals);
            swingDeviationsContext
                .AddFieldEnumLookup(
                    BestmixToken.Field_SwingDeviationType,
                    x => x.SwingDeviationType,
                    BestmixSwingDeviationType.GetAll(),
                    null,
                    null,
                    false,
                    null,
                    false);
        }
        else
        {
            swingDeviationsContext
                .AddFieldNumeric(
                    BestmixToken.Field_SwingLowerDeviation, x => x.VisualLower, true,
                    materialDecimals, SwingDeviationChanged);
            swingDeviationsContext
                .AddFieldNumeric(
                    BestmixToken.Field_SwingUpperDeviation, x => x.VisualUpper, true,
                    materialDecimals, SwingDeviationChanged);
            swingDeviationsContext
                .AddFieldEnumLookup(
                    BestmixToken.Field_SwingDeviationType,
                    x => x.SwingDeviationType,
                    BestmixSwingDeviationType.GetAll(),
                    SwingDeviationTypeChanged);
        }

        // The column is keyed with SwingReference so it can be found by that key rather than by
        // position.
        if (_showReference)
        {
            swingDeviationsContext
                    .AddFieldNumeric(
                        BestmixToken.Field_ReferenceValue, x => x.VisualreferenceValue, false,
                        numberOfDecimals: materialDecimals)
                    .Key = swingReferenceKey;
        }

        swingDeviationsContext
            .AddFieldNumeric(
                BestmixToken.Field_SwingMin, x => x.VisualSwingMinimum, false, numberOfDecimals:
                materialDecimals);
        swingDeviationsContext
            .AddFieldNumeric(
                BestmixToken.Field_SwingMax, x => x.VisualSwingMaximum, false, numberOfDecimals:
                materialDecimals);

        // Active has a change callback in both modes, so toggling it always rewrites the recipe's
        // deviations.
        swingDeviationsContext
            .AddFieldCheckBox(BestmixToken.Field_Active, x => x.Active, true, SwingDeviationChanged);

        swingDeviationsContext.DynamicItems = () => ExternalMaterialRows;
        // The grid's layout is stored under its own user-setting key, separate from the filter
        // choice.
        swingDeviationsContext.UserSettings =
            UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey
                .Recipe_Swing_ExternalMaterialGrid);

        return swingDeviationsContext;
    }

    private void MapDeviationsToExternalMaterialRows(
        IReadOnlyCollection<Bestmix.Domain.Blobs.Swing.Deviations.SwingExternalMaterialDeviation>
            externalMaterialDeviations)
    {
        // ToDictionary throws if two deviations share an ExternalConstraintId, so each constraint
        // may carry at most one deviation.
        var deviationsByConstraintId = (externalMaterialDeviations ?? [])
            .ToDictionary(x => x.ExternalConstraintId,
                x => x.SwingDeviation);

        foreach (var row in ExternalMaterialRows)
        {
            // A null lookup result falls back to a default deviation, so rows without a stored
            // deviation still get Active, type and bounds values.
            var deviation = deviationsByConstraintId
                                .GetValueForKey(row.ExternalConstraint.Id)
                            ?? Bestmix.Domain.Blobs.Swing.Deviations.SwingDeviation.CreateDefault();

            row.Active = deviation.Active;
            row.SwingDeviationTypeName = deviation.SwingDeviationTypeName;
            // Visual lower and upper are converted according to the deviation type, so the same
            // stored number can show differently for different types.
            row.VisualLower = _swingVisualValueHelper
                .MapToMaterialVisualLowerUpper(deviation.SwingDeviationTypeName, deviation.Lower);
            row.VisualUpper = _swingVisualValueHelper
                .MapToMaterialVisualLowerUpper(deviation.SwingDeviationTypeName, deviation.Upper);
        }
    }

    private void MapReferencesToExternalMaterialRows(
        Bestmix.Domain.Blobs.Swing.References.SwingReferences swingReferences)
    {
        // Unlike the deviations, the references argument is used without a null check, and
        // duplicate constraint ids would make ToDictionary throw.
        var referencesForConstraints = swingReferences.ExternalMaterialReferences
            .ToDictionary(x => x.ExternalConstraintId);

        foreach (var row in ExternalMaterialRows)
        {
            var reference = referencesForConstraints.GetValueForKey(row.ExternalConstraint.Id);
            // A missing reference or reference value is passed on as null to the visual mapping.
            row.VisualreferenceValue =
                _swingVisualValueHelper.MapToMaterialVisualAbsolute(reference?.SwingReference?.ReferenceValue);
        }
    }

    private void MapConstraintsToMaterialRows(
        Bestmix.Domain.Blobs.Swing.Constraints.SwingConstraints swingConstraints)
    {
        // Keyed by constraint id, with the same duplicate rule as the references.
        var constraintsForExternal = swingConstraints.ExternalMaterialConstraints
            .ToDictionary(x => x.ExternalConstraintId);

        foreach (var row in ExternalMaterialRows)
        {
            var constraint = constraintsForExternal.GetValueForKey(row.ExternalConstraint.Id);
            row.VisualSwingMinimum =
                _swingVisualValueHelper.MapToMaterialVisualAbsolute(constraint?.Minimum);
            row.VisualSwingMaximum =
                _swingVisualValueHelper.MapToMaterialVisualAbsolute(constraint?.Maximum);
        }
    }

    /// <summary>
    /// Handles edits of lower, upper and Active. All rows are written back to the recipe first,
    /// then constraints are recalculated on that recipe, and the controller is told last that
    /// material constraints changed.
    /// </summary>
    private Task SwingDeviationChanged(
        RowCellValue arg)
    {
        MapRowsToExternalMaterialDeviations();
        _swingHelper.CalculateConstraints(_recipe);
        _controller.OnMaterialConstraintEdited(_recipe, SingleFormulaChanges.MaterialConstraints);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Follows the same path as SwingDeviationChanged. The new type is read from the rows during
    /// write-back, not from the arguments.
    /// </summary>
    private Task SwingDeviationTypeChanged(
        SwingExternalMaterialRow arg1,
        BestmixSwingDeviationType arg2)
    {
        MapRowsToExternalMaterialDeviations();
        _swingHelper.CalculateConstraints(_recipe);
        _controller.OnMaterialConstraintEdited(_recipe, SingleFormulaChanges.MaterialConstraints);
        return Task.CompletedTask;
    }

    private void MapRowsToExternalMaterialDeviations()
    {
        // Deviations equal to the default are dropped, so the recipe keeps only the rows a user
        // has changed from the default.
        var collection = ExternalMaterialRows
            .Select(MapExternalMaterialRowToDeviation)
            .Where(x => !x.SwingDeviation.IsDefaultValue());

        _recipe.SwingExternalMaterialDeviations = new Bestmix.Domain.Blobs.Swing.Deviations.SwingExternalMaterialDeviationCollection(collection);
    }

    private Bestmix.Domain.Blobs.Swing.Deviations.SwingExternalMaterialDeviation MapExternalMaterialRowToDeviation(
        SwingExternalMaterialRow row)
    {
        var id = row.ExternalConstraint.Id;
        // Starts from the recipe's stored deviation for this constraint when Find returns one,
        // otherwise from a new default deviation with the row's id. Fields the row does not carry
        // therefore keep their stored values.
        var deviation =
            _recipe.SwingExternalMaterialDeviations?.Find(id)
            ?? new Bestmix.Domain.Blobs.Swing.Deviations.SwingExternalMaterialDeviation
            {
                ExternalConstraintId = id,
                SwingDeviation = Bestmix.Domain.Blobs.Swing.Deviations.SwingDeviation.CreateDefault()
            };

        var swingDeviation = deviation.SwingDeviation;
        swingDeviation.Active = row.Active;

        // Outside animal-type mode, type, lower and upper are copied back. Lower and upper are
        // converted from visual values using the row's type, mirroring
        // MapDeviationsToExternalMaterialRows.
        if (!_swingHelper.SwingFromAnimalType)
        {
            swingDeviation.SwingDeviationTypeName = row.SwingDeviationTypeName;
            swingDeviation.Lower = _swingVisualValueHelper
                .MapFromMaterialVisualLowerUpper(swingDeviation.SwingDeviationTypeName, row.VisualLower);
            swingDeviation.Upper = _swingVisualValueHelper
                .MapFromMaterialVisualLowerUpper(swingDeviation.SwingDeviationTypeName, row.VisualUpper);
        }

        return deviation;
    }

    private string GetDataFromUserSettings(
        NorrorelUserSettingCategory userSettingCategory,
        string userSettingKey)
    {
        // The key is built from both category and key name, and its Name is what the data store is
        // indexed by. SetDataInUserSettings builds it the same way, so reads and writes meet.
        var key = NorrorelUserSettingKey.GetOrCreateKey(userSettingCategory, userSettingKey);
        return UserSettingsService.Data.GetValueForKey(key.Name);
    }

    private void ApplyFilterSwingExternalMaterialRow(
        string swingFilterName)
    {
        NorrorelFilter<SwingExternalMaterialRow> filter = new();
        // Only the with-constraints filter adds conditions, one on the minimum and one on the
        // maximum, joined with OR so a row with either bound is shown. Any other filter name
        // leaves the filter empty and shows every row.
        if (swingFilterName == BestmixSwingFilter.WithConstraints.Name)
        {
            filter.AddFilterField(
                NorrorelBooleanOperator.Or,
                x => x.VisualSwingMinimum,
                NorrorelFilterOperator.IsNotNull,
                null,
                NorrorelFilterFieldParenthesisMode.None);
            filter.AddFilterField(
                NorrorelBooleanOperator.Or,
                x => x.VisualSwingMaximum,
                NorrorelFilterOperator.IsNotNull,
                null,
                NorrorelFilterFieldParenthesisMode.None);
        }

        // Each call replaces the fixed filter. An empty filter from any other name therefore
        // removes an earlier with-constraints filter.
        SwingExternalMaterialsContext.FixedFilter = filter;
    }

    private void BuildSwingFilterButton()
    {
        NorrorelMenuItemCollection filterButtons = new();

        NorrorelFilterDropdownContext swingFilterDropdown = new();
        // The same UiLabel_EntityView token with the IngredientsSum parameter labels the dropdown
        // here and keys SelectedFilterValues below.
        swingFilterDropdown.AddEnumFilterCheckFieldsOr(
            BestmixSwingFilter.GetAll(),
            BestmixSwingFilter.GetByName(_swingFilterName),
            BestmixToken.UiLabel_EntityView
                .WithParams(BestmixToken.Navigation_IngredientsSum),
            OnSwingFilterEdited);

        // All is registered as the dropdown's default value.
        swingFilterDropdown.DefaultFilterValues
            .Add(BestmixSwingFilter.All);

        _swingFilterNameToken =
            BestmixToken.UiLabel_EntityView.WithParams(BestmixToken.Navigation_IngredientsSum);
        // The entry is created empty and then given the current filter name, so the dropdown opens
        // showing the saved choice.
        swingFilterDropdown.SelectedFilterValues.Add(_swingFilterNameToken, []);
        swingFilterDropdown.SelectedFilterValues[_swingFilterNameToken].Add(_swingFilterName);

        SwingFilterDropdownContext = swingFilterDropdown;

        NorrorelMenuFilterButton swingExternalMaterialFilterButton = new(SwingFilterDropdownContext);
        // Called once after setup so the button reflects the preselected value.
        swingExternalMaterialFilterButton.Filtercontext.FilterEdited();
        filterButtons.Add(swingExternalMaterialFilterButton);
        FilterButtons = filterButtons;
    }

    private Task OnSwingFilterEdited(
        FilterArgs arg)
    {
        // Stores the chosen filter name, saves it for later sessions, and applies it to the grid.
        _swingFilterName = arg.FilterFieldName;
        SetDataInUserSettings(BestmixUserSettingCategory.Recipe,
            UserSettingKey.UserSettingsRecipe_RecipeSwingExternalMaterialFilter.Name,
            _swingFilterName);
        ApplyFilterSwingExternalMaterialRow(_swingFilterName);
        // Clearing before adding keeps exactly one selected filter name under the token.
        SwingFilterDropdownContext.SelectedFilterValues[_swingFilterNameToken].Clear();
        SwingFilterDropdownContext.SelectedFilterValues[_swingFilterNameToken].Add(_swingFilterName);
        // FilterButtons holds only the button built in BuildSwingFilterButton, so First picks that
        // one. Calling FilterEdited on it refreshes the button after the selection change.
        FilterButtons
            .OfType<NorrorelMenuFilterButton>()
            .First()
            .Filtercontext
            .FilterEdited();
        return Task.CompletedTask;
    }

    private void SetDataInUserSettings(
        NorrorelUserSettingCategory userSettingCategory,
        string userSettingKey,
        string dataToSave)
    {
        var key = NorrorelUserSettingKey.GetOrCreateKey(userSettingCategory, userSettingKey);
        UserSettingsService.Data.SetValueForKey(key.Name, dataToSave);
    }
}
