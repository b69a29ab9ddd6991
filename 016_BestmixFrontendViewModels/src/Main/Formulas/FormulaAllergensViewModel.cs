/*
 * Drives the allergens tab of a formula editor, showing the entity's AllergenValues in a grid
 * alongside a status filter dropdown, an allergen selection table chooser and a portion field.
 * Initialization first restores the status filter and the selection table from user settings kept
 * per template, then builds the sequencer that orders the grid rows, then the grid and the
 * buttons, and finally the status filter. The grid reads its items, sequencer and fixed filter
 * through delegates, so replacing AllergenContextSequencer or AllergensFilter changes what the
 * grid reads next. Edits to declaration status, numeric cells or the portion either mark the
 * formula's allergen changes dirty or run the shared allergen and claims calculation.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.Trackers.Formula;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

/// <summary>
/// Base for the formula and recipe variants; subclasses supply the user setting keys, the setting
/// category and whether the grid can be edited.
/// </summary>
public abstract class FormulaAllergensViewModel<TRecipeBase> : FormulaEditViewModelPartBase<TRecipeBase>, IHasAllergenSelectionTable, IFormulaAllergensViewModel where TRecipeBase : RecipeBase
{
    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Allergens;
    /// <summary>
    /// Cast of the parent; it is null when the parent is another type, and initialization reads the
    /// template through it.
    /// </summary>
    public FormulaEditViewModel<TRecipeBase> FormulaEditViewModel => ParentViewModel as FormulaEditViewModel<TRecipeBase>;

    public NorrorelGridContext<AllergenValue> AllergensGridContext { get; private set; }
    public NorrorelFilter<AllergenValue> AllergensFilter { get; private set; }

    public INorrorelFormContext AllergenSelectionTableFormContext { get; private set; }
    public INorrorelFormContext PortionFormContext { get; private set; }
    public NorrorelMenuItemCollection AllergenFilterButton { get; set; }
    public NorrorelFilterDropdownContext AllergensFilterDropdownContext { get; private set; }
    public NorrorelEnum AllergenStatusToken { get; private set; }
    public ListAllergenSelectionTable AllergenSelectionTable { get; set; }
    public bool MandatoryAllergenSelectionTable { get; set; }
    /// <summary>
    /// Identifies the formula's template; GetOrCreateUserTemplateKey adds it to setting key names
    /// so each template keeps its own settings.
    /// </summary>
    protected NorrorelTypedId TemplateTypedId => ((Formula)Entity)?.GetTemplateTypedId();
    /// <summary>
    /// Starts as All, which ApplyFilterAllergenStatus treats as no status filter.
    /// </summary>
    public string AllergenStatusName { get; set; } = AllergenFilter.All.Name;

    public abstract NorrorelUserSettingKey UserSettingsAllergenView { get; }
    public abstract NorrorelUserSettingKey UserSettingsAllergenSelectionTable { get; }
    protected abstract NorrorelUserSettingCategory UserSettingCategory { get; }
    /// <summary>
    /// Orders the grid rows by AllergenId, following the id list built in
    /// ApplyAllergenSelectionTable.
    /// </summary>
    public NorrorelSequencer<AllergenValue, int> AllergenContextSequencer { get; set; }

    protected abstract bool IsAllergensGridReadOnly { get; }

    /// <summary>
    /// Order matters: settings must load before the sequencer is built from the chosen table, and
    /// the grid and filter button must exist before the filter is applied and the first filter
    /// button is notified.
    /// </summary>
    public override async Task OnInitialized()
    {
        using(WaitCursor.CreateWaitCursor())
        {
            await base.OnInitialized();

            // False when the template does not offer allergen selection tables.
            MandatoryAllergenSelectionTable = (FormulaEditViewModel.FormulaRelatedTemplate as IHasAllergenSelectionTableSelection)?.MandatoryAllergenSelectionTable ?? false;

            await GetFiltersFromUserSettings();
            await ApplyAllergenSelectionTable();

            BuildAllergensGridContext();
            await BuildAllergensButtons();

            // Takes the first filter button, which is the only item CreateAllergenFilterButtons
            // adds, so the dropdown reflects the restored status.
            AllergenFilterButton.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();

            ApplyFilterAllergenStatus();
        }
    }

    public void RefreshAllergens() => AllergensGridContext?.RefreshData();

    private void ApplyFilterAllergenStatus()
    {
        // Without a grid there is nothing to filter, so AllergensFilter stays unchanged.
        if(AllergensGridContext == null)
        {
            return;
        }

        var filter = new NorrorelFilter<AllergenValue>();

        // For All the filter has no fields, so every row is shown; for any other status only rows
        // whose DisplayCalculatedStatusName equals that name stay visible.
        if(AllergenStatusName != AllergenFilter.All.Name)
        {
            filter.AddFilterField(NorrorelBooleanOperator.And, x => x.DisplayCalculatedStatusName, NorrorelFilterOperator.Equal, AllergenStatusName);
        }

        AllergensFilter = filter;
    }

    /// <summary>
    /// Restores the saved status name when one is stored; otherwise the current name, All by
    /// default, is kept.
    /// </summary>
    private Task GetFiltersFromUserSettings(bool refreshFilters = false)
    {
        var userSettingkey = GetOrCreateUserTemplateKey(UserSettingsAllergenView);
        var userSettingValue = UserSettingsService.Data.GetValueForKey(userSettingkey.Name);

        if(userSettingValue is not null)
        {
            AllergenStatusName = userSettingValue;
        }

        return GetAllergenSelectionTableFromUserSettings(refreshFilters);
    }

    private async Task GetAllergenSelectionTableFromUserSettings(bool refreshFilters)
    {
        var allergenSelectionTables = (FormulaEditViewModel.FormulaRelatedTemplate as IHasAllergenSelectionTableSelection)?.AllergenSelectionTables;

        var userSettingkey = GetOrCreateUserTemplateKey(UserSettingsAllergenSelectionTable);
        var userSettingValue = UserSettingsService.Data.GetValueForKey(userSettingkey.Name);

        // A refresh with nothing stored leaves the current table as it is.
        if(refreshFilters && userSettingValue is null)
        {
            return;
        }

        // Leaves the choice of table to the helper, which gets this view model, the template's
        // tables and the setting key.
        await AllergenSelectionTableHelper.SetSelectedAllergenSelectionTable(this, allergenSelectionTables, userSettingkey);

        // On a first load with nothing stored, the table that was picked is saved, so later visits
        // find it under the key.
        if(!refreshFilters && userSettingValue is null && AllergenSelectionTable is not null)
        {
            UserSettingsService.Data.SetValueForKey(userSettingkey.Name, AllergenSelectionTable?.Id.ToString());
        }
    }

    private NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
    {
        // For example, a key named K on a template with id 12 and domain type T gives the key name
        // "K_12_T" in the subclass's category.
        return NorrorelUserSettingKey.GetOrCreateKey(UserSettingCategory, $"{userSettingKey.Name}_{TemplateTypedId.Id}_{TemplateTypedId.DomainTypeName}");
    }

    /// <summary>
    /// Builds the selection table form, then the filter button collection, then the portion form.
    /// </summary>
    private async Task BuildAllergensButtons()
    {
        AllergenSelectionTableFormContext = await CreateAllergenSelectionTableFormContext();
        AllergenFilterButton = CreateAllergenFilterButtons();
        PortionFormContext = await CreatePortionFormContext();
    }

    private async Task<INorrorelFormContext> CreateAllergenSelectionTableFormContext()
    {
        var allergenSelectionTables = (FormulaEditViewModel.FormulaRelatedTemplate as IHasAllergenSelectionTableSelection)?.AllergenSelectionTables;

        // Picking a table in the form calls SelectAllergenSelectionTable, which saves the choice
        // and rebuilds the row order.
        return await AllergenSelectionTableHelper.CreateAllergenSelectionTableFormContext(this,
                                                                                              allergenSelectionTables,
                                                                                              allergenSelectionTable => SelectAllergenSelectionTable(allergenSelectionTable),
                                                                                              true);
    }

    /// <summary>
    /// Holds a single filter button, which is the one the First() calls elsewhere look up.
    /// </summary>
    private NorrorelMenuItemCollection CreateAllergenFilterButtons()
    {
        AllergensFilterDropdownContext = CreateAllergensFilterContext();

        var allergenFilterDropdown = new NorrorelMenuFilterButton(AllergensFilterDropdownContext);

        var collection = new NorrorelMenuItemCollection();
        collection.Add(allergenFilterDropdown);

        return collection;
    }

    private async Task<INorrorelFormContext> CreatePortionFormContext()
    {
        var portions = await ApiClient.GetListObjects<ListPortion>();

        // Liquid recipes can use any portion; for other recipes, portions whose unit type is the
        // volume unit are filtered out.
        var filter = Entity.LiquidRecipe ?
                     new NorrorelFilter<ListPortion>() :
                     new NorrorelFilter<ListPortion>(x => x.UnitTypeName, NorrorelFilterOperator.Different, BestmixUnitType.VolumeUnit.Name);

        var context = new NorrorelFormContext<TRecipeBase>(this)
               {
                   LabelWidth = 60,
                   Entity = Entity
               };
        // Read-only mode shows the translated portion token as plain text; otherwise a lookup lets
        // the user pick a portion, which triggers recalculation.
        if (IsAllergensGridReadOnly)
                context.AddFieldText(BestmixToken.Field_Portion,
                                              centity => centity.AllergenPortion.DisplayToken.TokenTranslatedValue,
                                              DisplayWidth.Thousand)
                            .WithIsReadOnly(true);
        else
                context.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Portion,
                                                        centity => centity.AllergenPortion,
                                                        portions,
                                                        filter,
                                                        additionalOnSelectItemChanged: OnPortionSelected)
                            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.Recipe,
                                                                                                                    BestmixToken.UiLabel_PortionInformation,
                                                                                                                    BestmixToken.MsgBox_YouNeedToSelectAPortion,
                                                                                                                    this));
        return context;
    }

    private async Task OnPortionSelected(ListPortion portion)
    {
        // A cleared selection sets the id to null before the shared function recalculates the
        // entity's allergens and claims.
        Entity.AllergenPortionId = portion?.Id;

        await ExecuteSharedFunction(SharedFunction.FormulaCalculateAllergensAndClaims, Entity);
    }

    private NorrorelFilterDropdownContext CreateAllergensFilterContext()
    {
        var result = new NorrorelFilterDropdownContext();

        // Offers every AllergenFilter value with the current status preselected, and sends each
        // change to OnAllergensViewFilterEdited.
        result.AddEnumFilterCheckFieldsOr(NorrorelEnum.GetAll<AllergenFilter>(),
                                           NorrorelEnum.GetByName<AllergenFilter>(AllergenStatusName),
                                           BestmixToken.Field_AllergenCalculatedStatus,
                                           OnAllergensViewFilterEdited);

        result.DefaultFilterValues.Add(AllergenFilter.All);

        AllergenStatusToken = BestmixToken.Field_AllergenCalculatedStatus;
        // Seeds the selected values under the status token with the restored name, so the dropdown
        // opens showing the current status.
        result.SelectedFilterValues.Add(AllergenStatusToken, []);
        result.SelectedFilterValues[AllergenStatusToken].Add(AllergenStatusName);
        return result;
    }

    private Task OnAllergensViewFilterEdited(FilterArgs arg)
    {
        // Replaces the selection instead of adding to it, so only one status is ever active.
        AllergenStatusName = arg.FilterFieldName;
        AllergensFilterDropdownContext.SelectedFilterValues[AllergenStatusToken].Clear();
        AllergensFilterDropdownContext.SelectedFilterValues[AllergenStatusToken].Add(AllergenStatusName);

        // Saves the status under the template key, so the next initialization restores it.
        var userSettingKey = GetOrCreateUserTemplateKey(UserSettingsAllergenView);

        UserSettingsService.Data.SetValueForKey(userSettingKey.Name, AllergenStatusName, false);

        // Notifies the dropdown first, then rebuilds the fixed filter that the grid reads through
        // its delegate.
        AllergenFilterButton.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();

        ApplyFilterAllergenStatus();

        return Task.CompletedTask;
    }

    private async Task SelectAllergenSelectionTable(ListAllergenSelectionTable allergenSelectionTable)
    {
        AllergenSelectionTable = allergenSelectionTable;
        // Clears user sorting so that the new table's sequence decides the row order.
        AllergensGridContext?.ClearUserSorting?.Invoke();
        var userSettingKey = GetOrCreateUserTemplateKey(UserSettingsAllergenSelectionTable);

        // Stores the table id, or null when the selection is cleared, under the template key.
        UserSettingsService.Data.SetValueForKey(userSettingKey.Name, AllergenSelectionTable?.Id.ToString());

        await ApplyAllergenSelectionTable();
    }

    private void BuildAllergensGridContext()
    {
        var userSettingsAllergenDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name);

        // Shares the recipe composition decimals setting, which is stored as JSON; with no stored
        // value, the numeric columns show 4 decimals.
        var numberOfDecimals = userSettingsAllergenDecimals == null ? 4 : userSettingsAllergenDecimals.FromJson<int>();

        var gridContext = new NorrorelGridContext<AllergenValue>();

        gridContext.AddSubEntityOverviewFields(x => x.Allergen);

        // The unit and ManageValue columns are added but hidden until the user shows them.
        gridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.Allergen.Unit.DescriptionOrNoDescription).WithIsVisible(false);

        gridContext.AddFieldLabel(BestmixToken.Field_CalculatedStatusAsterisk, x => x.Status.TranslateToken.TokenTranslatedValue);

        // The decorator adds an equation marker when the status came from an equation.
        gridContext.AddFieldLabel(BestmixToken.Field_CalculatedStatus,
                                   x => x.DisplayCalculatedStatus.TranslateToken.TokenTranslatedValue)
                   .WithDecorator(AllergenValueDecorator);

        gridContext.AddFieldCheckBox(BestmixToken.Field_ManageValue, x => x.Allergen.ManageValue, false).WithShowCheckboxAutoFilterOptions(true).WithIsVisible(false);

        // In editable mode, choosing a declaration status marks the formula's allergen changes
        // dirty; in read-only mode the status is shown as a label.
        if(!IsAllergensGridReadOnly)
        {
            var declarationStatusValues = BestmixAllergenStatus.GetDeclarationStatusValues();

            gridContext.AddFieldEnumLookup(BestmixToken.Field_DeclarationStatus,
                                           x => x.DeclarationStatus,
                                           declarationStatusValues,
                                                (_, _) =>
                                                {
                                                    Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.Allergens);

                                                    return Task.CompletedTask;
                                                })
                       .WithShowClearButton(true);
        }
        else
        {
            gridContext.AddFieldLabel(BestmixToken.Field_DeclarationStatus, x => x.DeclarationStatus);
        }

        // The concentration, max CC and particulate columns can be edited and share the decimals
        // and the dirty-marking handler; the total CC column has no edit handler.
        var concentrationField = gridContext.AddFieldNumeric(NorrorelTranslateToken.Field_Value, x => x.DisplayConcentrationValue, false);
        concentrationField.NumberOfDecimals = numberOfDecimals;
        concentrationField.OnGridCellsUserEdited = HandleGridCellEdited;

        var maxCcField = gridContext.AddFieldNumeric(BestmixToken.Field_MaxCcValue, x => x.DisplayMaxCcValue, false);
        maxCcField.NumberOfDecimals = numberOfDecimals;
        maxCcField.OnGridCellsUserEdited = HandleGridCellEdited;

        var particulateField = gridContext.AddFieldNumeric(BestmixToken.Field_ParticulateValue, x => x.DisplayParticulateValue, false);
        particulateField.NumberOfDecimals = numberOfDecimals;
        particulateField.OnGridCellsUserEdited = HandleGridCellEdited;

        gridContext.AddFieldNumeric(BestmixToken.Field_TotalCcValue, x => x.DisplayTotalCcValue, false, numberOfDecimals);

        // These delegates let the grid pick up a new sequencer or filter without being rebuilt.
        gridContext.DynamicItems = () => Entity.AllergenValues;
        gridContext.DynamicSequencer = () => AllergenContextSequencer;

        gridContext.ShowAutoFilterRow = true;
        gridContext.HideEntitiesBlockedBySecurity = true;
        // Grid layout settings are stored under the controller's template key for the
        // AllergenValue overview grid.
        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(FormulaEditViewModel.Controller.GetOrCreateUserTemplateKey(NorrorelUserSettingKey.GetOrCreateKeyForOverviewGrid<AllergenValue>()));
        gridContext.DynamicFixedFilter = () => AllergensFilter;
        gridContext.ShowEditorButtonsAlways = true;
        AllergensGridContext = gridContext;
    }

    /// <summary>
    /// Every cell stays transparent; cells whose status came from an equation also get the equation
    /// image and its message token.
    /// </summary>
    private NorrorelGridCellDecoration AllergenValueDecorator(RowCellValue row)
    {
        var allergenValue = (AllergenValue)row.CurrentRow;

        if(allergenValue.CalculatedStatusNameFromEquation == null)
        {
            return new NorrorelGridCellDecoration(NorrorelColor.Transparent);
        }

        return new NorrorelGridCellDecoration(NorrorelColor.Transparent, BestmixImage.Equation, BestmixToken.ErrMsg_CalculatedByEquation);
    }

    /// <summary>
    /// With no table selected, all sequenced allergen ids are used; otherwise the full table is
    /// fetched by id and its sequence is used, which is null when the table has no values.
    /// </summary>
    public async Task ApplyAllergenSelectionTable()
    {
        List<int> allergenIds;

        if(AllergenSelectionTable == null)
        {
            allergenIds = await AllergenSelectionTableHelper.GetAllSequencedAllergenIds();
        }
        else
        {
            var allergenSelectionTable = await ApiClient.Get<AllergenSelectionTable>(AllergenSelectionTable.Id);
            allergenIds = allergenSelectionTable.AllergenSelectionValues?.GetAllergenSequence();
        }

        // Each AllergenValue is placed in the grid by the position of its AllergenId in that list.
        AllergenContextSequencer = new NorrorelSequencer<AllergenValue, int>(x => x.AllergenId, allergenIds);
    }

    /// <summary>
    /// Optimization changes the values, so the grid is refreshed and the allergens marked dirty.
    /// </summary>
    public override Task OnAfterOptimize()
    {
        RefreshAllergens();
        Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.Allergens);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Which cells changed does not matter; any edit marks the formula's allergen changes dirty.
    /// </summary>
    private Task HandleGridCellEdited(List<RowCellValue> value)
    {
        Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.Allergens);

        return Task.CompletedTask;
    }
}
