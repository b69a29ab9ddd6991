/*
 * Shows an ingredient's allergen values in an editable grid, with a status filter and a choice of
 * allergen selection table, and saves both choices per ingredient template in user settings.
 * OnInitialized first reads the saved view and table, then builds the grid row order from the
 * chosen table, then the grid, the filter button and the table form. Cell-edit handlers clear
 * dependent fields, flag pending changes on the parent edit view model and run a shared
 * recalculation for the edited allergen. The grid reads its items and its row order through
 * lambdas, so replacing AllergenContextSequencer or the entity takes effect without rebuilding the
 * grid.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients;

/// <summary>
/// Each property setter below returns early when the value is unchanged, so bindings only get a
/// change notification on a real change.
/// </summary>
public class IngredientAllergensViewModel : EditViewModelPartBase<Ingredient>, IIngredientAllergensViewModel, IHasAllergenSelectionTable
{
    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Allergens;
    /// <summary>
    /// The `as` cast yields null when the parent is some other view model, and most methods here
    /// dereference the result, so this part needs an IngredientEditViewModel parent.
    /// </summary>
    public IngredientEditViewModel IngredientEditViewModel => ParentViewModel as IngredientEditViewModel;

    private NorrorelGridContext<AllergenValue> _allergensGridContext;

    public NorrorelGridContext<AllergenValue> AllergensGridContext
    {
        get => _allergensGridContext;
        private set
        {
            if (Equals(_allergensGridContext, value))
                return;
            _allergensGridContext = value;
            OnPropertyChanged();
        }
    }

    private NorrorelFilter<AllergenValue> _allergensFilter;

    public NorrorelFilter<AllergenValue> AllergensFilter
    {
        get => _allergensFilter;
        private set
        {
            if (Equals(_allergensFilter, value))
                return;
            _allergensFilter = value;
            OnPropertyChanged();
        }
    }

    private INorrorelFormContext _allergenSelectionTableFormContext;

    public INorrorelFormContext AllergenSelectionTableFormContext
    {
        get => _allergenSelectionTableFormContext;
        private set
        {
            if (Equals(_allergenSelectionTableFormContext, value))
                return;
            _allergenSelectionTableFormContext = value;
            OnPropertyChanged();
        }
    }

    private NorrorelMenuItemCollection _allergenFilterButton;

    public NorrorelMenuItemCollection AllergenFilterButton
    {
        get => _allergenFilterButton;
        set
        {
            if (Equals(_allergenFilterButton, value))
                return;
            _allergenFilterButton = value;
            OnPropertyChanged();
        }
    }

    private NorrorelFilterDropdownContext _allergensFilterDropdownContext;

    public NorrorelFilterDropdownContext AllergensFilterDropdownContext
    {
        get => _allergensFilterDropdownContext;
        private set
        {
            if (Equals(_allergensFilterDropdownContext, value))
                return;
            _allergensFilterDropdownContext = value;
            OnPropertyChanged();
        }
    }

    private NorrorelEnum _allergenViewToken;

    public NorrorelEnum AllergenViewToken
    {
        get => _allergenViewToken;
        private set
        {
            if (Equals(_allergenViewToken, value))
                return;
            _allergenViewToken = value;
            OnPropertyChanged();
        }
    }

    private ListAllergenSelectionTable _allergenSelectionTable = default!;

    public ListAllergenSelectionTable? AllergenSelectionTable
    {
        get => _allergenSelectionTable;
        set
        {
            if (Equals(_allergenSelectionTable, value))
                return;
            _allergenSelectionTable = value;
            OnPropertyChanged();
        }
    }

    private bool _mandatoryAllergenSelectionTable = default!;

    public bool MandatoryAllergenSelectionTable
    {
        get => _mandatoryAllergenSelectionTable;
        set
        {
            if (_mandatoryAllergenSelectionTable == value)
                return;
            _mandatoryAllergenSelectionTable = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Null when there is no entity. GetOrCreateUserTemplateKey reads its Id and DomainTypeName to
    /// scope every saved setting to the ingredient's template.
    /// </summary>
    protected NorrorelTypedId? TemplateTypedId => Entity?.GetTemplateTypedId();

    #region ==========  AllergenContext  ==========
    
    /// <summary>
    /// Starts on the "All" view, which adds no filter condition; a saved user setting replaces it
    /// during initialization.
    /// </summary>
    private string _allergenViewName = AllergenFilter.All.Name;
    public string AllergenViewName
    {
        get => _allergenViewName;
        set
        {
            if (string.Equals(_allergenViewName, value, StringComparison.Ordinal))
                return;
            _allergenViewName = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Orders grid rows by allergen id. ApplyAllergenSelectionTable replaces it, and the grid picks
    /// up the new instance through its DynamicSequencer lambda.
    /// </summary>
    private NorrorelSequencer<AllergenValue, int> _allergenContextSequencer = default!;

    public NorrorelSequencer<AllergenValue, int> AllergenContextSequencer
    {
        get => _allergenContextSequencer;
        set
        {
            if (Equals(_allergenContextSequencer, value))
                return;
            _allergenContextSequencer = value;
            OnPropertyChanged();
        }
    }

    #endregion

    #region ==========  DynnamicContext Initialization  ==========

    /// <summary>
    /// The order matters. Saved settings load first because the filter dropdown preselects
    /// AllergenViewName and the row sequence depends on AllergenSelectionTable. The grid must exist
    /// before ApplyFilterAllergenView, which does nothing while AllergensGridContext is null.
    /// BuildAllergensButtons must run before the button lookup on the next lines.
    /// </summary>
    public override async Task OnInitialized()
    {
        using (WaitCursor.CreateWaitCursor())
        {
            await base.OnInitialized();
        
            // Falls back to false when the parent has no ingredient template.
            MandatoryAllergenSelectionTable = IngredientEditViewModel.IngredientTemplate?.MandatoryAllergenSelectionTable ?? false;
        
            await GetFiltersFromUserSettings();
            await ApplyAllergenSelectionTable();
        
            BuildAllergensGridContext();
            await BuildAllergensButtons();
        
            // BuildAllergensButtons puts exactly one NorrorelMenuFilterButton into the collection,
            // so First() finds it. FilterEdited refreshes it with the preselected view.
            AllergenFilterButton.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
            ApplyFilterAllergenView();
        }
    }
    
    private void ApplyFilterAllergenView()
    {
        if (AllergensGridContext != null)
        {
            // A new filter on each call keeps earlier conditions from piling up. For "All",
            // neither branch adds a field, so every row shows.
            AllergensFilter = new NorrorelFilter<AllergenValue>();
            if (AllergenViewName == AllergenFilter.Present.Name)
                AllergensFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsPresent, NorrorelFilterOperator.EqualTo, true);
            if (AllergenViewName == AllergenFilter.CrossContamination.Name)
                AllergensFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsCrossContamination, NorrorelFilterOperator.EqualTo, true);
            AllergensGridContext.FixedFilter = AllergensFilter;
        }
    }
    
    /// <summary>
    /// A saved view name replaces the default only when one exists. A missing key keeps the current
    /// AllergenViewName.
    /// </summary>
    private async Task GetFiltersFromUserSettings(bool refreshFilters = false)
    {           
        var userSettingKey = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsIngredient_AllergenView);      
        var savedAllergenView = UserSettingsService.Data.GetValueForKey(userSettingKey.Name);
        if (savedAllergenView != null)
            AllergenViewName = savedAllergenView;
        await GetAllergenSelectionTableFromUserSettings(refreshFilters);
    }

    /// <summary>
    /// The table helper runs on a normal load, and on a refresh only when a saved table id exists.
    /// </summary>
    private async Task GetAllergenSelectionTableFromUserSettings(bool refreshFilters)
    {
        var allergenSelectionTables = IngredientEditViewModel.IngredientTemplate.AllergenSelectionTables;
        var userSettingKey = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsIngredient_AllergenSelectionTable);
        var savedAllergenSelectionTableId = UserSettingsService.Data.GetValueForKey(userSettingKey.Name);
        if (!refreshFilters || savedAllergenSelectionTableId != null)
            await AllergenSelectionTableHelper.SetSelectedAllergenSelectionTable(this, allergenSelectionTables, userSettingKey);
        // On a first load with nothing saved, the table the helper picked is stored, so later
        // loads find a saved id.
        if (!refreshFilters && savedAllergenSelectionTableId == null && AllergenSelectionTable != null)
            UserSettingsService.Data.SetValueForKey(userSettingKey.Name, AllergenSelectionTable?.Id.ToString());
    }
    
    private NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
    {
        // The key joins the base key name with the template's id and domain type name. For
        // example, base "K", template id 7 and type "T" give "K_7_T", so each template keeps its
        // own view and table choice.
        return NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.Ingredient, $"{userSettingKey.Name}_{TemplateTypedId.Id}_{TemplateTypedId.DomainTypeName}");
    }

    /// <summary>
    /// The filter dropdown context must exist before the menu button wraps it.
    /// </summary>
    private async Task BuildAllergensButtons()
    {
        await CreateAllergensFilterContext();

        var allergensFilterButtons = new NorrorelMenuItemCollection();
        var allergenFilterButton = new NorrorelMenuFilterButton(AllergensFilterDropdownContext);
        allergensFilterButtons.Add(allergenFilterButton);
        AllergenFilterButton = allergensFilterButtons;
      
        var allergenSelectionTables = IngredientEditViewModel.IngredientTemplate.AllergenSelectionTables;
        // The form calls SelectAllergenSelectionTable when the user picks another table.
        AllergenSelectionTableFormContext = await AllergenSelectionTableHelper.CreateAllergenSelectionTableFormContext(this, allergenSelectionTables, SelectAllergenSelectionTable);
    }

    private Task CreateAllergensFilterContext()
    {
        var allergenFilterDropdownContext = new NorrorelFilterDropdownContext();
        // Lists every AllergenFilter value and preselects the one matching the current
        // AllergenViewName. Picking one calls OnAllergensViewFilterEdited.
        allergenFilterDropdownContext.AddEnumFilterCheckFieldsOr(NorrorelEnum.GetAll<AllergenFilter>(), NorrorelEnum.GetByName<AllergenFilter>(AllergenViewName), BestmixToken.Field_AllergenStatus, OnAllergensViewFilterEdited);
        allergenFilterDropdownContext.DefaultFilterValues.Add(AllergenFilter.All);
        AllergenViewToken = BestmixToken.Field_AllergenStatus;
        // The selected values are kept per field token. They start with the current view name, so
        // the dropdown shows the saved choice at once.
        allergenFilterDropdownContext.SelectedFilterValues.Add(AllergenViewToken, []);
        allergenFilterDropdownContext.SelectedFilterValues[AllergenViewToken].Add(AllergenViewName);

        AllergensFilterDropdownContext = allergenFilterDropdownContext;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Only one view can be active, so the selection list is cleared before adding the new name.
    /// The choice is saved under the template-scoped key before the button is refreshed and the
    /// grid filter is rebuilt.
    /// </summary>
    private Task OnAllergensViewFilterEdited(FilterArgs arg)
    {
        AllergenViewName = arg.FilterFieldName;
        AllergensFilterDropdownContext.SelectedFilterValues[AllergenViewToken].Clear();
        AllergensFilterDropdownContext.SelectedFilterValues[AllergenViewToken].Add(AllergenViewName);
        
        var userSettingKey = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsIngredient_AllergenView);
        UserSettingsService.Data.SetValueForKey(userSettingKey.Name, AllergenViewName);
        
        AllergenFilterButton.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
        ApplyFilterAllergenView();
        
        return Task.CompletedTask;
    }
    
    /// <summary>
    /// The new table is saved as the user setting, or a null id when none is chosen. Clearing the
    /// user's grid sorting keeps the table's row order from being hidden behind an earlier column
    /// sort.
    /// </summary>
    private async Task SelectAllergenSelectionTable(ListAllergenSelectionTable allergenSelectionTable)
    {
        AllergenSelectionTable = allergenSelectionTable;
        AllergensGridContext?.ClearUserSorting?.Invoke();
        var userSettingKey = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsIngredient_AllergenSelectionTable);
        UserSettingsService.Data.SetValueForKey(userSettingKey.Name, allergenSelectionTable?.Id.ToString());
        await ApplyAllergenSelectionTable();
        
    }
    
    private void BuildAllergensGridContext()
    {
        var allergensGridContext = new NorrorelGridContext<AllergenValue>();
        // The number of decimals comes from the recipe composition setting and defaults to 4 when
        // it is not saved. For example, a stored "2" parses to 2, and every numeric column below
        // uses that value.
        var compositionDecimalsString = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name);
        var compositionDecimals = compositionDecimalsString?.FromJson<int>() ?? 4;
        
        // Adds the allergen's own overview columns ahead of the ingredient-specific columns.
        allergensGridContext.AddSubEntityOverviewFields(allergenValue => allergenValue.Allergen);
        allergensGridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.Allergen.Unit.DescriptionOrNoDescription);
        allergensGridContext.AddFieldEnumLookup(BestmixToken.Field_Present, x => x.Present, NorrorelEnum.GetAll<AllergenPresent>(), OnPresentChanged);
        // Percentage is read-only while the allergen is not present. An edit triggers the shared
        // recalculation for that allergen.
        allergensGridContext.AddFieldNumeric(BestmixToken.Field_Percentage, x => x.DisplayPercentage, isReadOnlyBindingPath: x => x.IsNotPresent, numberOfDecimalsBindingPath: null, onGridCellUserEdited: OnPercentageEdited).NumberOfDecimals = compositionDecimals;
        allergensGridContext.AddFieldCheckBox(BestmixToken.Field_ManageValue, x => x.Allergen.ManageValue, isEditable: true).WithShowCheckboxAutoFilterOptions();
        // Editing the value also recalculates the base values. Whether the cell is read-only comes
        // from the row's IsConcentrationValueReadOnly.
        allergensGridContext.AddFieldNumeric(NorrorelTranslateToken.Field_Value, x => x.DisplayConcentrationValue, isReadOnlyBindingPath: x => x.IsConcentrationValueReadOnly, numberOfDecimalsBindingPath: null, onGridCellUserEdited: OnValueEdited).NumberOfDecimals = compositionDecimals;
        // Cross contamination is read-only on rows where the allergen is present, and those cells
        // get the decoration from CrossContaminationDecorateGrey.
        allergensGridContext.AddFieldEnumLookup(BestmixToken.Field_CrossContamination, x => x.CrossContamination, NorrorelEnum.GetAll<AllergenCrossContamination>(), OnCrossContaminationChanged).WithDynamicIsReadonly<AllergenValue>(x => x.IsPresent).WithDecorator(CrossContaminationDecorateGrey);
        // Max cross-contamination value, particulate percentage and particulate grams share
        // IsCcValueReadOnly. Each edit runs the same recalculation.
        allergensGridContext.AddFieldNumeric(BestmixToken.Field_MaxCcValue, x => x.DisplayMaxCcValue, isReadOnlyBindingPath: x => x.IsCcValueReadOnly, numberOfDecimalsBindingPath: null, onGridCellUserEdited: OnMaxCcOrParticulateValueEdited).NumberOfDecimals = compositionDecimals;
        allergensGridContext.AddFieldNumeric(BestmixToken.Field_ParticulatePercentage, x => x.DisplayParticulatePercentage, isReadOnlyBindingPath: x => x.IsCcValueReadOnly, numberOfDecimalsBindingPath: null, onGridCellUserEdited: OnPercentageEdited).NumberOfDecimals = compositionDecimals;
        allergensGridContext.AddFieldNumeric(BestmixToken.Field_ParticulateValueInGram, x => x.DisplayParticulateValueInGram, isReadOnlyBindingPath: x => x.IsCcValueReadOnly, numberOfDecimalsBindingPath: null, onGridCellUserEdited: OnMaxCcOrParticulateValueEdited).NumberOfDecimals = compositionDecimals;

        // The lambda is evaluated by the grid, so it always shows the current Entity's allergen
        // values rather than a snapshot.
        allergensGridContext.DynamicItems = () => Entity.AllergenValues;
        allergensGridContext.DynamicSequencer = () => AllergenContextSequencer;
        allergensGridContext.ShowAutoFilterRow = true;
        allergensGridContext.HideEntitiesBlockedBySecurity = true;
        // Grid layout settings are scoped through the parent's template key, so each template
        // keeps its own column setup.
        allergensGridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(IngredientEditViewModel.GetOrCreateUserTemplateKey(NorrorelUserSettingKey.GetOrCreateKeyForOverviewGrid<AllergenValue>()));
        
        AllergensGridContext = allergensGridContext;
    }
    
    private static NorrorelGridCellDecoration CrossContaminationDecorateGrey(RowCellValue rowCellValue)
    {
        // Only rows where the allergen is present get the fixed text colour. Any other row, or a
        // row that is not an AllergenValue, gets null, meaning no decoration.
        if (rowCellValue.CurrentRow is AllergenValue { IsPresent: true })
            return new NorrorelGridCellDecoration { TextColor = NorrorelColor.FromHexValueOrName("#999999") };

        return null;
    }
    
    /// <summary>
    /// Any choice other than Yes clears both the display and the stored fields for max cross
    /// contamination, particulate percentage and particulate grams, so no stale values stay behind
    /// a read-only cell.
    /// </summary>
    private Task OnCrossContaminationChanged(AllergenValue value, AllergenCrossContamination crossContamination)
    {
        IngredientEditViewModel.HasPendingAllergensChanges = true;
        if (crossContamination != AllergenCrossContamination.Yes)
        {
            value.DisplayMaxCcValue = null;
            value.MaxCcValue = null;
            value.DisplayParticulatePercentage = null;
            value.ParticulatePercentage = null;
            value.DisplayParticulateValueInGram = null;
            value.ParticulateValueInGram = null;
        }
        
        return Task.CompletedTask;
    }
    
    /// <summary>
    /// A row that is not an AllergenValue still marks pending changes but skips the recalculation.
    /// The shared function gets the whole entity plus the edited allergen's id.
    /// </summary>
    private async Task OnMaxCcOrParticulateValueEdited(RowCellValue arg)
    {
        IngredientEditViewModel.HasPendingAllergensChanges = true;
        if (arg.CurrentRow is AllergenValue allergenValue)
        {
            await ExecuteSharedFunction(SharedFunction.CalculateAllergenBaseValues, Entity, new FunctionArgument().WithInt(allergenValue.AllergenId));
        }
    }
    
    private async Task OnValueEdited(RowCellValue arg)
    {
        IngredientEditViewModel.HasPendingAllergensChanges = true;
        if (arg.CurrentRow is AllergenValue allergenValue)
        {
            await ExecuteSharedFunction(SharedFunction.CalculateAllergenBaseValues, Entity, new FunctionArgument().WithInt(allergenValue.AllergenId));
        }
    }

    /// <summary>
    /// Any answer other than Yes clears percentage and value in both display and stored form. Yes
    /// forces cross contamination to No.
    /// </summary>
    private Task OnPresentChanged(AllergenValue value, AllergenPresent present)
    {   
        IngredientEditViewModel.HasPendingAllergensChanges = true;
        if (present != AllergenPresent.Yes)
        {
            value.Percentage = null;
            value.DisplayPercentage = null;
            value.DisplayConcentrationValue = null;
            value.Value = null;
        }
        else
        {
            //When present is Yes then Cross Contamination must be No
            value.CrossContamination = AllergenCrossContamination.No;
            // Reuses the cross-contamination handler to clear the cross-contamination fields. It
            // returns an already-completed task, so not awaiting it changes nothing.
            OnCrossContaminationChanged(value, AllergenCrossContamination.No);
        }
        
        return Task.CompletedTask;
    }

    private async Task OnPercentageEdited(RowCellValue arg)
    {
        IngredientEditViewModel.HasPendingAllergensChanges = true;
        if (arg.CurrentRow is AllergenValue allergenValue)
        {
            await ExecuteSharedFunction(SharedFunction.CalculateAllergenBaseValues, Entity, new FunctionArgument().WithInt(allergenValue.AllergenId));
        }
    }
    
    /// <summary>
    /// The list entry is used only for its Id. The full table is fetched to read its allergen
    /// selection values, and the null-conditional gives a null sequence when that table has no
    /// values.
    /// </summary>
    private async Task ApplyAllergenSelectionTable()
    {
        List<int> sequencedAllergenIds;
        if (AllergenSelectionTable != null)
        {
            var allergenSelectionTable = await ApiClient.Get<AllergenSelectionTable>(AllergenSelectionTable.Id);
            sequencedAllergenIds = allergenSelectionTable.AllergenSelectionValues?.GetAllergenSequence();
        }
        else
        {
            // With no table selected, the helper supplies the full allergen order instead.
            sequencedAllergenIds = await AllergenSelectionTableHelper.GetAllSequencedAllergenIds();
        }
        // Rows are placed by the position of their AllergenId in the sequence list. For example,
        // the list [5, 2] puts allergen 5 above allergen 2.
        AllergenContextSequencer = new NorrorelSequencer<AllergenValue, int>(value => value.AllergenId, sequencedAllergenIds);
    }
    
    #endregion


}
