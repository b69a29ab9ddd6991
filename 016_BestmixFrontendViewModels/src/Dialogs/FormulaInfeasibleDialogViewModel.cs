/*
 * Offers the choice of how to deal with an infeasible formula: nutrient relaxation, extended
 * relaxation or none. Each choice method writes SubOptimal and then closes, so the caller reads
 * SubOptimal afterwards to learn the chosen mode. The CloseDialog path instead records a bool
 * DialogResult and forces SubOptimal back to None. The title and automation id are computed from
 * Entity, and the window setting is fetched for UserSettingKey.Formula_Infeasible with 1100 and
 * 150 as its defaults.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main;

namespace Bestmix.Frontend.ViewModels.Dialogs;

public class FormulaInfeasibleDialogViewModel<TFormula> : ViewModelBase,
    IDialog
    where TFormula : Formula
{
    /// <summary>
    /// The formula the dialog is about; the title and automation id are derived from it.
    /// </summary>
    TFormula entity;
    List<DialogButton> dialogButtons;
    bool dialogResult;
    bool isResizable;
    Func<bool, Task> closeDialog;
    NorrorelImage icon;
    WindowUserSetting windowUserSetting;
    SubOptimal subOptimal;
    bool isExtendedRelaxationVisisble;

    #region Public Properties
    public TFormula Entity
    {
        get => entity;
        private set
        {
            if (Equals(entity, value))
            {
                return;
            }

            // DisplayToken and AutomationId are computed from Entity, so their change
            // notifications go out along with Entity's.
            entity = value;
            OnPropertyChanged(nameof(DisplayToken));
            OnPropertyChanged(nameof(AutomationId));
            OnPropertyChanged(nameof(Entity));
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
    public bool DialogResult
    {
        get => dialogResult;
        set
        {
            if (dialogResult == value)
            {
                return;
            }
            dialogResult = value;
            OnPropertyChanged(nameof(DialogResult));
        }
    }
    public bool IsResizable
    {
        get => isResizable;
        set
        {
            if (isResizable == value)
            {
                return;
            }
            isResizable = value;
            OnPropertyChanged(nameof(IsResizable));
        }
    }
    public Func<bool, Task> CloseDialog
    {
        get => closeDialog;
        set
        {
            if (Equals(closeDialog, value))
            {
                return;
            }

            closeDialog = value;
            OnPropertyChanged(nameof(CloseDialog));
        }
    }

    public NorrorelImage Icon
    {
        get => icon;
        set
        {
            if (Equals(icon, value))
            {
                return;
            }

            icon = value;
            OnPropertyChanged(nameof(Icon));
        }
    }

    /// <summary>
    /// The first parameter is the entity's mapped domain-type name, lowered according to UI
    /// language capitalization, and the second is its DisplayValue. A null translation makes the
    /// first parameter null. Entity must be set before this is read, or the call throws.
    /// </summary>
    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_Optimize.WithParams(Entity.GetMappedDomainType().TranslateToken.TokenTranslatedValue?.ToLowerWithUiLanguageCapitalization() ?? null, Entity.DisplayValue);

    /// <summary>
    /// The automation id is derived from the title, so it also changes whenever Entity changes.
    /// </summary>
    public override string AutomationId => AutomationIdHelper.GetAutomationIdForDialog(this.DisplayToken);

    public WindowUserSetting WindowUserSetting
    {
        get => windowUserSetting;
        private set
        {
            if (Equals(windowUserSetting, value))
            {
                return;
            }

            windowUserSetting = value;
            OnPropertyChanged(nameof(WindowUserSetting));
        }
    }

    public SubOptimal SubOptimal
    {
        get => subOptimal;
        set
        {
            if (subOptimal == value)
            {
                return;
            }

            subOptimal = value;
            OnPropertyChanged(nameof(SubOptimal));
        }
    }

    /// <summary>
    /// Set only from the constructor flag passed by the caller, and exposed for binding.
    /// </summary>
    public bool IsExtendedRelaxationVisisble
    {
        get => isExtendedRelaxationVisisble;
        set
        {
            if (isExtendedRelaxationVisisble == value)
            {
                return;
            }

            isExtendedRelaxationVisisble = value;
            OnPropertyChanged(nameof(IsExtendedRelaxationVisisble));
        }
    }
    #endregion (Properties)

    public FormulaInfeasibleDialogViewModel(TFormula entity, bool hasFunctionSuboptimalExtendedOptimize)
    {
        this.Entity = entity;

        // Starts at None, so a dialog closed without a choice reports no relaxation.
        SubOptimal = SubOptimal.None;
        IsExtendedRelaxationVisisble = hasFunctionSuboptimalExtendedOptimize;

        IsResizable = true;

        // Closing through this delegate stores the result and resets SubOptimal to None, so this
        // path never reports a relaxation mode, whatever was chosen before.
        CloseDialog = async result =>
        {
            DialogResult = result;
            SubOptimal = SubOptimal.None;
            await TryCloseAsync();
        };

        Icon = BestmixImage.Optimize;

        // The setting is fetched or created once per dialog instance.
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Formula_Infeasible, 1100d, 150d);
    }

    /// <summary>
    /// The method is async void, so callers cannot await it. SubOptimal is set before the close
    /// starts, so the choice is already in place when closing runs.
    /// </summary>
    public async void NutrientRelaxation()
    {
        SubOptimal = SubOptimal.NutrientConstraints;
        await TryCloseAsync();
    }

    /// <summary>
    /// Chooses FormulaExtended. The choice itself is not checked against
    /// IsExtendedRelaxationVisisble.
    /// </summary>
    public async void ExtendedRelaxation()
    {
        SubOptimal = SubOptimal.FormulaExtended;
        await TryCloseAsync();
    }

    /// <summary>
    /// Unlike CloseDialog, this path leaves DialogResult unchanged.
    /// </summary>
    public async void NoRelaxation()
    {
        SubOptimal = SubOptimal.None;
        await TryCloseAsync();
    }
}
