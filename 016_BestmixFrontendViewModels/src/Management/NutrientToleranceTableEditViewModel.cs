/*
 * Edits a nutrient tolerance table on two tabs: General, bound to the header form, and a nutrient
 * tolerances tab shown only with the matching permission, holding a grid of NutrientToleranceValue
 * rows. After the entity is opened, the add button and the grid context are built, and the grid
 * reads its rows straight from the entity. Adding goes through a five-page wizard, and its
 * overview selection is sent in one API function call. Editing min or max cells sends one batched
 * call, and removing rows asks for confirmation first. Every change is sent through
 * ExecuteFunction with the current Entity, and the view model never edits the collection itself.
 */
using System.Linq.Expressions;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.FunctionArguments.NutrientToleranceTables;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.NutrientToleranceTables;

namespace Bestmix.Frontend.ViewModels.Management;

public class NutrientToleranceTableEditViewModel : EditViewModelBase<NutrientToleranceTable>, IHasTabIndexValidation
{
    /// <summary>
    /// These indices must match the order of the tabs in the view, because SelectedTabIndex and
    /// GetFieldsOnTab compare against them.
    /// </summary>
    private const int TabIndexGeneral = 0;
    private const int TabIndexNutrientTolerances = 1;

    private int _selectedTabIndex;
    public int SelectedTabIndex
    {
        get => _selectedTabIndex;
        set
        {
            // Returning early on an unchanged value avoids raising PropertyChanged when nothing
            // changed.
            if (_selectedTabIndex == value)
                return;

            _selectedTabIndex = value;
            OnPropertyChanged();
        }
    }

    public bool IsNutrientTolerancesVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.NutrientToleranceTableEdit_Tab_NutrientTolerances);

    private NorrorelMenuItemCollection _lookupButtons;
    public NorrorelMenuItemCollection LookupButtons
    {
        get => _lookupButtons;
        set
        {
            if (Equals(_lookupButtons, value))
                return;

            _lookupButtons = value;
            OnPropertyChanged();
        }
    }

    private NorrorelGridContext<NutrientToleranceValue> _nutrientToleranceValuesGridContext;
    public NorrorelGridContext<NutrientToleranceValue> NutrientToleranceValuesGridContext
    {
        get => _nutrientToleranceValuesGridContext;
        private set
        {
            if (Equals(_nutrientToleranceValuesGridContext, value))
                return;

            _nutrientToleranceValuesGridContext = value;
            OnPropertyChanged();
        }
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // An existing table opened with the tolerances permission starts on tab 1. A new table, or
        // a user without that permission, starts on tab 0.
        SelectedTabIndex = !IsNewlyCreatedEntity && IsNutrientTolerancesVisible ? TabIndexNutrientTolerances : TabIndexGeneral;
    }

    public override async Task OnAfterEntityOpened()
    {
        await base.OnAfterEntityOpened();

        // This runs only after the entity is opened, because the grid's rows and the wizard's
        // existing values are read from Entity.
        CreateLookupButtons();
        NutrientToleranceValuesGridContext = CreateNutrientToleranceValuesGridContext();
    }

    #region "Lookup Buttons"

    private void CreateLookupButtons()
    {
        var lookupButtons = new NorrorelMenuItemCollection();
        // The predicate ties the button's availability to HasAccessRead.
        lookupButtons.Add(
            new NorrorelMenuButton(BestmixToken.UiLabel_AddNutrient, NorrorelImage.Plus, CommandBuilder.CreateAsync(async () => { await AddNutrientToleranceValues(); }), () => HasAccessRead));

        LookupButtons = lookupButtons;
    }

    private async Task AddNutrientToleranceValues()
    {
        // One SharedPendingChanges instance is handed to all five pages.
        var sharedState = new SharedPendingChanges();
        var nutrients = (await ApiClient.GetListObjects<ListNutrient>()).ToList();
        // The set is built with the custom comparer, so the overview page gets the table's current
        // values compared by that comparer.
        var existingNutrientToleranceValues = Entity.NutrientToleranceValues.ToHashSet(NutrientToleranceValue.CustomValueComparer);

        var pages = new List<IWizardPageViewModel>
        {
            new SelectWithListControlViewModel<ListNutrient>(sharedState, nutrients),
            new SelectEnumViewModel<BestmixFormulaNutrientValueType>(sharedState, FormulaNutrientConstraintHelper.GetAll(true), BestmixToken.Field_Base, BestmixToken.Field_Base),
            new SelectEnumViewModel<BestmixToleranceType>(sharedState, BestmixToleranceType.GetAll(), BestmixToken.Field_ToleranceType, BestmixToken.Field_ToleranceTypes),
            new SelectEnumViewModel<BestmixToleranceLevel>(sharedState, BestmixToleranceLevel.GetAll(), BestmixToken.Field_ToleranceLevel, BestmixToken.Field_ToleranceLevels),
            new NutrientTolerancesOverviewViewModel(sharedState, existingNutrientToleranceValues, BestmixToken.UiLabel_Overview)
        };

        var settings = new WizardSettings(BestmixToken.UILabel_NutrientTolerances,
            BestmixImage.NutrientToleranceTable,
            UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.NutrientToleranceTable_Wizard_Window, 1400, 800),
            UserSettingKey.WizardProgressBarIsCollapsed);

        var context = new WizardContext(pages, settings);

        //unblock the window (so the user can move around in the entire application), while still running the following code
        var success = await DialogProvider.ShowWizard(context, this);
        // A cancelled or failed wizard adds nothing, and only the overview page's SelectedItems
        // are sent.
        if (success)
        {
            var selectedNutrientToleranceValues = context.GetPage<NutrientTolerancesOverviewViewModel>().SelectedItems;
            await AddNutrientToleranceValues(selectedNutrientToleranceValues);
        }
    }

    private async Task AddNutrientToleranceValues(IEnumerable<NutrientToleranceValue> nutrientToleranceValues)
    {
        // An empty selection skips the API call entirely.
        if (!nutrientToleranceValues.Any())
            return;

        await ExecuteFunction(ApiFunction.AddValuesToNutrientToleranceValues, Entity, new FunctionArgument().WithJsonObject(nutrientToleranceValues));
    }

    #endregion

    #region "Grids"

    private NorrorelGridContext<NutrientToleranceValue> CreateNutrientToleranceValuesGridContext()
    {
        var ctx = new NorrorelGridContext<NutrientToleranceValue>();

        // Grid Columns
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, _ => _.Nutrient.Code);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, _ => _.Nutrient.DescriptionText);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, _ => _.Nutrient.ExtendedDescriptionText).WithIsVisible(false);
        ctx.AddFieldLabel(BestmixToken.Field_Base, _ => _.BaseType.DisplayValue);
        ctx.AddFieldLabel(BestmixToken.Field_ToleranceType, _ => _.ToleranceType.DisplayValue);
        ctx.AddFieldLabel(BestmixToken.Field_ToleranceLevel, _ => _.ToleranceLevel.DisplayValue);
        ctx.AddFieldLabel(BestmixToken.Field_Unit, _ => _.UnitDescription);
        // Both numeric columns share one edit handler, and the property name tells it whether the
        // minimum or the maximum was changed.
        ctx.AddFieldNumeric(BestmixToken.Field_MinTolerance, _ => _.VisualMinimum, true, _ => _.NumberOfDecimals, async listRowCell => { await OnMinMaxListEdited(listRowCell, nameof(NutrientToleranceValue.VisualMinimum)); });
        ctx.AddFieldNumeric(BestmixToken.Field_MaxTolerance, _ => _.VisualMaximum, true, _ => _.NumberOfDecimals, async listRowCell => { await OnMinMaxListEdited(listRowCell, nameof(NutrientToleranceValue.VisualMaximum)); });

        // Context menu
        ctx.ContextMenuItems = new NorrorelMenuItemCollection(
            new NorrorelMenuButton(BestmixToken.Button_RemoveNutrients, NorrorelImage.Delete, CommandBuilder.CreateAsync(
                () => RemoveNutrientToleranceValues(ctx.SelectedItems), null, Key.Delete), () => HasAccessRead)
        );

        // The lambda reads Entity.NutrientToleranceValues on each call rather than capturing the
        // collection once, so it follows whatever Entity holds at that moment.
        ctx.DynamicItems = () => Entity.NutrientToleranceValues;
        ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.NutrientToleranceTable_Edit_NutrientToleranceValuesGrid);
        // This single chained assignment sets both flags to true.
        ctx.HideEntitiesBlockedBySecurity = ctx.HideLookupEditValueWhenNoPermission = true;

        return ctx;
    }

    /// <summary>
    /// Builds one ValueArg per edited cell, keyed by nutrient id and the base type, tolerance type
    /// and tolerance level names, and sends them in one call. For example, pasting into the minimum
    /// cells of three rows gives three ValueArgs that all carry "VisualMinimum".
    /// </summary>
    private async Task OnMinMaxListEdited(List<RowCellValue> listRowCell, string fieldName)
    {
        var args = new SetMinMaxValuesForNutrientToleranceArgs();
        foreach (var cur in listRowCell)
        {
            var item = (NutrientToleranceValue) cur.CurrentRow;
            // A cell without a row ends the whole method, so nothing is sent, not even the values
            // collected before it.
            if (item == null)
                return;

            // The cast keeps an empty cell as null rather than zero.
            double? value = (double?) cur.CellValue;
            var ta = new SetMinMaxValuesForNutrientToleranceArgs.ValueArg(item.NutrientId, item.BaseTypeName, item.ToleranceTypeName, item.ToleranceLevelName, fieldName, value);
            args.ValueArgs.Add(ta);
        }

        await ExecuteFunction(ApiFunction.SetMinMaxValuesForNutrientToleranceValues, Entity, args);
    }

    private async Task RemoveNutrientToleranceValues(NorrorelObservableCollection<NutrientToleranceValue> selectedItems)
    {
        // A null or empty selection returns before the confirmation box is shown.
        if (selectedItems.IsNullOrEmpty())
            return;

        // GetValueOrDefault turns a dismissed box with no answer into false, so it counts as No.
        bool answer = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveSelectedNutrients, BestmixToken.MsgBox_RemoveSelectedNutrientsTitle, MsgBoxButton.YesNo, MsgBoxImage.Question).GetValueOrDefault();
        if (answer)
        {
            await ExecuteFunction(ApiFunction.RemoveValuesFromNutrientToleranceValues, Entity, new FunctionArgument().WithJsonObject(selectedItems));
            // The selection is reset after removal, so the grid no longer points at rows that were
            // just removed.
            NutrientToleranceValuesGridContext.ResetSelectedItem();
        }
    }

    #endregion

    /// <summary>
    /// Holds one error flag per tab index in ten fixed slots.
    /// </summary>
    public bool[] TabErrors { get; } = new bool[10];

    /// <summary>
    /// Only the General tab reports bound fields for validation, and every other index gets an
    /// empty list.
    /// </summary>
    public List<string> GetFieldsOnTab(int tabIndex)
    {
        if (tabIndex == TabIndexGeneral)
            return TabValidator.GetBoundFields(HeaderFormContext);
        return new List<string>();
    }
}
