/*
 * Lets the user split one ingredient of a recipe across dosing places by percentage, in a
 * resizable dialog. The constructor looks up the recipe's entry for the ingredient and edits the
 * result of Clone() on its values, or a new empty collection when there is no entry. The grid
 * shows those values: the plus button appends selected places, and the context menu removes
 * selected rows after a Yes answer. Percentage edits and removals recompute PercentageSum, which
 * drives IsPercentageSum100 and TotalToken. OK closes with true only when the list is empty or the
 * sum rounds to 100, Cancel closes with false, and callers read the outcome from DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Enums;

namespace Bestmix.Frontend.ViewModels.Main;

public partial class AssignDosingPlaceDialogViewModel : ViewModelBase, IDialog
{
    private double _percentageSum;

    /// <summary>
    /// GridContext is built before DosingPlaceValues is assigned. This works because its
    /// DynamicItems lambda reads the property only when the grid asks for items. CalculateSum runs
    /// last so the initial total reflects the loaded values.
    /// </summary>
    public AssignDosingPlaceDialogViewModel(RecipeBase entity, ListIngredient ingredient)
    {
        DialogButtons = BuildDialogButtons();
        IsResizable = true;
        // DialogResult is stored before TryCloseAsync, so it is already set when closing completes
        // and the caller reads it.
        CloseDialog = async result =>
        {
            DialogResult = result;
            await TryCloseAsync();
        };

        Icon = BestmixImage.DosingPlace;
        // 800 by 600 is the window size used when no saved setting exists yet for this key.
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Ingredient_AssignDosingPlace_Window, 800d, 600d);

        DisplayToken = BestmixToken.UiLabel_AssignDosingPlacesForIngredient_DialogTitle.WithParams(ingredient.DisplayValue);

        Buttons = new NorrorelMenuItemCollection
        {
            BuildPlusButton(),
        };

        GridContext = BuildGridContext();

        // A recipe without an entry for this ingredient yields null here, and the dialog then
        // starts with an empty list.
        var ingredientDosingPlaceValue = entity.DosingPlaces.FirstOrDefault(x => x.IngredientId == ingredient.Id);
        DosingPlaceValues = ingredientDosingPlaceValue?.DosingPlaceValues.Clone() ?? new NorrorelObservableCollection<DosingPlaceValue>();

        CalculateSum();
    }
    
    public List<DialogButton> DialogButtons { get; private set; }
    public bool DialogResult { get; set; }
    public bool IsResizable { get; set; }
    public Func<bool, Task> CloseDialog { get; set; }

    public NorrorelImage Icon { get; set; }
    public WindowUserSetting WindowUserSetting { get; private set; }
    public override NorrorelTranslateToken DisplayToken { get; }
    public NorrorelMenuItemCollection Buttons { get; private set; }
    public INorrorelGridContext GridContext { get; private set; }
    public NorrorelObservableCollection<DosingPlaceValue> DosingPlaceValues { get; private set; }

    public double PercentageSum
    {
        get => _percentageSum;
        private set
        {
            // An unchanged sum returns early, so repeated recalculations raise no property
            // notifications.
            if (_percentageSum == value) return;
            _percentageSum = value;
            // IsPercentageSum100 and TotalToken are computed from PercentageSum and store nothing,
            // so they are notified here for the view to refresh them.
            NotifyOfPropertyChange(nameof(IsPercentageSum100));
            NotifyOfPropertyChange(nameof(TotalToken));
            NotifyOfPropertyChange(nameof(PercentageSum));
        }
    }

    // Compared at the two decimals TotalToken shows, so 33.3 + 33.3 + 33.4 counts as 100.
    public bool IsPercentageSum100 => Math.Round(PercentageSum, 2) == 100;

    public NorrorelTranslateToken TotalToken
    {
        get => BestmixToken.UiLabel_TotalPercentage.WithParams(PercentageSum.FormatWithNumberOfDecimals(2));
    }

    public override string AutomationId => AutomationIdHelper.GetAutomationIdForDialog(DisplayToken);

    private List<DialogButton> BuildDialogButtons()
    {
        return new List<DialogButton>
        {
            new(NorrorelTranslateToken.Ok,
                CommandBuilder.CreateAsync(async x =>
                {
                    // An empty list may be confirmed, which clears all assignments. A non-empty
                    // list must round to 100: rows of 60 and 30 give 90, so the message box
                    // appears and the dialog stays open.
                    if (DosingPlaceValues.Any() && !IsPercentageSum100)
                    {
                        DialogProvider.ShowMessageBox(this,
                            BestmixToken.MsgBox_NotPossibleSaveDosingPlaceValues,
                            BestmixToken.MsgBox_SaveDosingPlaceValues);

                        return;
                    }

                    await CloseDialog(true);
                }), ButtonColorStyle.Green),
            new(NorrorelTranslateToken.Cancel,
                CommandBuilder.CreateAsync(async x => { await CloseDialog(false); }), ButtonColorStyle.Red, true)
        };
    }

    private NorrorelMenuFlyoutButton BuildPlusButton()
    {
        var addDosingPlace = BestmixToken.UiLabel_AddDosingPlace;
        var selectDosingPlacesDialog = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListDosingPlace>();

        selectDosingPlacesDialog.EntitiesSelected += (sender, args) =>
        {
            foreach (var dosingPlace in args.Entities)
            {
                // Places already in the list, matched by DosingPlaceId, are skipped, so
                // re-selecting a place adds no second row. New rows carry only the id.
                if (DosingPlaceValues.Any(x => x.DosingPlaceId == dosingPlace.Id)) continue;
                var dosingPlaceValue = new DosingPlaceValue {DosingPlaceId = dosingPlace.Id};
                DosingPlaceValues.Add(dosingPlaceValue);
            }
        };

        return NorrorelPlusButtonBuilder.Create(addDosingPlace, selectDosingPlacesDialog);
    }

    private INorrorelGridContext BuildGridContext()
    {
        var context = new NorrorelGridContext<DosingPlaceValue>();
        context.AddSubEntityLookupEditFields(x => x.DosingPlace);
        // Percentages are edited with 2 decimals. After each edit, OnPercentageChanged recomputes
        // the total.
        context.AddFieldNumeric(BestmixToken.Field_Percentage, x => x.VisualPercentage, true, 2, OnPercentageChanged);
        context.ContextMenuItems = new NorrorelMenuItemCollection
        {
            new NorrorelMenuButton(BestmixToken.Button_RemoveDosingPlaces, NorrorelImage.Delete,
                CommandBuilder.Create(RemoveDosingPlaces, null, Key.Delete), () => true)
        };
        context.DynamicItems = () => DosingPlaceValues;
        return context;
    }

    private Task OnPercentageChanged(RowCellValue row)
    {
        CalculateSum();
        return Task.CompletedTask;
    }

    private void RemoveDosingPlaces()
    {
        if (DialogProvider.ShowMessageBox(this,
                BestmixToken.MsgBox_RemoveDosingPlaces, BestmixToken.Button_RemoveDosingPlaces, MsgBoxButton.YesNo,
                MsgBoxImage.Question) == true)
        {
            // Rows are removed only on a Yes answer. The selection is then reset so it no longer
            // points at removed rows.
            DosingPlaceValues.RemoveRange(GridContext.SelectedItems);
            GridContext.ResetSelectedItem();
        }

        CalculateSum();
        // TotalToken is notified explicitly because the PercentageSum setter raises nothing when
        // the sum is unchanged.
        NotifyOfPropertyChange(() => TotalToken);
    }

    private void CalculateSum()
    {
        // The percentages are nullable. The sum skips empty cells, so 50, empty and 50 give 100,
        // and an empty list gives 0.
        PercentageSum = DosingPlaceValues.Select(x => x.VisualPercentage).Sum() ?? 0;
    }
}
