/*
 * Shows a dialog with a grid of formula rows that break constraints; the user can only close it.
 * The constructor stores the title token, image, user-settings key and close callback.
 * OnInitialized then builds the single Close button and the grid context. The grid's DynamicItems
 * reads FormulaInfeasibleConstraintRows each time items are requested, so it shows whatever list
 * the property holds at that moment. On a closing deactivation the stored callback runs once and
 * is then cleared.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Norrorel.Framework.UserSettings.Controls;

namespace Bestmix.Frontend.ViewModels.Dialogs;

public class FormulaInfeasibleConstraintsDialogViewModel : DialogViewModelBase, ICanConfirm
{
    private List<FormulaInfeasibleConstraintRow> formulaInfeasibleConstraintRows;
    private Action closeCallback;
    private List<DialogButton> dialogButtons;
    private NorrorelGridContext<FormulaInfeasibleConstraintRow> formulaInfeasibleConstraintsContext;
    /// <summary>
    /// Key used in CreateFormulaMessagesContext to fetch or create the grid's user settings.
    /// </summary>
    private NorrorelUserSettingKey _userSettingsKey;

    #region Properties
    public List<FormulaInfeasibleConstraintRow> FormulaInfeasibleConstraintRows
    {
        get => formulaInfeasibleConstraintRows;
        set
        {
            // List<T> keeps reference equality, so assigning a new list with the same contents
            // still raises the change notification.
            if (Equals(formulaInfeasibleConstraintRows, value))
            {
                return;
            }

            formulaInfeasibleConstraintRows = value;
            OnPropertyChanged(nameof(FormulaInfeasibleConstraintRows));
        }
    }
    public Action CloseCallback
    {
        get => closeCallback;
        // Only the constructor and OnDeactivated assign this, so the callback cannot be swapped
        // from outside after construction.
        private set
        {
            if (Equals(closeCallback, value))
            {
                return;
            }

            closeCallback = value;
            OnPropertyChanged(nameof(CloseCallback));
        }
    }
    public List<DialogButton> DialogButtons
    {
        get => dialogButtons;
        set
        {
            if (Equals(dialogButtons, value))
            {
                return;
            }

            dialogButtons = value;
            OnPropertyChanged(nameof(DialogButtons));
        }
    }
    public NorrorelGridContext<FormulaInfeasibleConstraintRow> FormulaInfeasibleConstraintsContext
    {
        get => formulaInfeasibleConstraintsContext;
        set
        {
            if (Equals(formulaInfeasibleConstraintsContext, value))
            {
                return;
            }

            formulaInfeasibleConstraintsContext = value;
            OnPropertyChanged(nameof(FormulaInfeasibleConstraintsContext));
        }
    }
    public NorrorelImage DialogImage { get; }
    public override NorrorelTranslateToken DisplayToken { get; }
    public override NorrorelImage Image => DialogImage;
    #endregion (Properties)

    public FormulaInfeasibleConstraintsDialogViewModel(NorrorelTranslateToken displayToken, NorrorelUserSettingKey userSettingsKey, NorrorelImage dialogImage, Action closeCallback)
    {
        _userSettingsKey = userSettingsKey;
        DisplayToken = displayToken;
        UseModernStyle = false;
        DialogImage = dialogImage;
        CloseCallback = closeCallback;
    }

    public override async Task OnInitialized()
    {
        // Base initialization runs first; the buttons and grid context exist only after this
        // method completes.
        await base.OnInitialized();

        DialogButtons = CreateButtons();
        FormulaInfeasibleConstraintsContext = CreateFormulaMessagesContext();
    }

    private NorrorelGridContext<FormulaInfeasibleConstraintRow> CreateFormulaMessagesContext()
    {
        // Settings are read each time a context is built, and only UseRecipeVersions is consulted,
        // to decide whether a Version column exists.
        var apsettings = new ApplicationSettings(ClientContext);
        var context = new NorrorelGridContext<FormulaInfeasibleConstraintRow>();

        // The SubOptimal flag appears as a read-only checkbox for each row.
        context.AddFieldCheckBox(BestmixToken.Field_SubOptimal, x => x.SubOptimal, isEditable: false);
        context.AddFieldText(NorrorelTranslateToken.Field_Code, x => x.Formula.Code);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Formula.DescriptionText);
        // The extended description column is part of the grid but starts hidden.
        context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Formula.ExtendedDescriptionText).WithIsVisible(false);
        context.AddFieldLabel(BestmixToken.Field_Site, x => x.Formula.Site.DescriptionOrNoDescription);
        context.AddFieldLabel(BestmixToken.Field_Customer, x => x.Formula.Customer.DescriptionOrNoDescription);

        // With recipe versions off, no Version column is added at all.
        if (apsettings.UseRecipeVersions)
        {
            context.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Formula.Version, isEditable: true);
        }

        context.AddFieldLabel(BestmixToken.Field_Constraint, x => x.Constraint.TokenTranslatedValue);
        context.AddFieldLabel(BestmixToken.Field_ConstraintDetailInfo, x => x.ConstraintDetailInfo);

        // The lambda reads the property on each call rather than capturing a list, so rows
        // assigned after initialization still reach the grid.
        context.DynamicItems = () => FormulaInfeasibleConstraintRows;
        context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_userSettingsKey);

        return context;
    }

    private List<DialogButton> CreateButtons()
    {
        // One Close button whose async command calls TryCloseAsync; the three trailing booleans
        // are passed by position.
        var buttons = new List<DialogButton>()
        {
            new DialogButton(
                token: NorrorelTranslateToken.Button_Close,
                command: CommandBuilder.CreateAsync(_ => TryCloseAsync()),
                colorStyle: ButtonColorStyle.Inherit,
                false,
                true,
                true)
        };

        return buttons;
    }

    public override async Task OnDeactivated(bool close)
    {
        // A deactivation without close leaves the callback in place. A closing deactivation
        // invokes it and then clears it, so a later close cannot run it twice. The
        // null-conditional call also tolerates a null callback from the constructor.
        if (close)
        {
            CloseCallback?.Invoke();
            CloseCallback = null;
        }

        // Base deactivation runs only after the callback has been handled.
        await base.OnDeactivated(close);
    }
}
