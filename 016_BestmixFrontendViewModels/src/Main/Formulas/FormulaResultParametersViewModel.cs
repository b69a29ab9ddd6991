/*
 * Shows the result parameters of one formula entity in a pop-out window by wrapping an
 * InputResultParametersViewModel. The window setting is keyed by the entity's domain type
 * category. Refresh replaces the entity and the inner view model in place, so the same window can
 * show another formula. CloseCommand closes the window, and a closing deactivation invokes
 * CloseCallback once and then clears it.
 */
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public class FormulaResultParametersViewModel<TFormula> : ViewModelBase, IHasWindowUserSetting where TFormula : DomainObject
{
    public TFormula? Entity
    {
        get;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            // DisplayToken is built from Entity, so its change is raised as well.
            OnPropertyChanged(nameof(DisplayToken));
            OnPropertyChanged();
        }
    }

    public InputResultParametersViewModel<TFormula>? InputResultParametersViewModel
    {
        get;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged();
        }
    }
    public ICommand CloseCommand { get; }
    public WindowUserSetting WindowUserSetting { get; }

    public override NorrorelImage Image => BestmixImage.PopOutResultParameters;
    /// <summary>
    /// The null-forgiving operator relies on Entity having been set, which the constructor does
    /// before anything reads this.
    /// </summary>
    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_ResultParametersForEntity.WithParams(Entity!.GetMappedDomainType().DisplayValue, Entity.DisplayValue);

    public Action? CloseCallback
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged();
        }
    }

    public FormulaResultParametersViewModel(TFormula entity, InputResultParametersViewModel<TFormula> inputResultParametersViewModel)
    {
        Entity = entity;
        InputResultParametersViewModel = inputResultParametersViewModel;
        CloseCommand = CommandBuilder.CreateAsync(async o =>
        {
            await TryCloseAsync();
        });

        // Building the key from the domain type's category gives each formula domain type its own
        // window setting, with 800 and 600 passed as dimensions.
        var windowUserSettingKey = NorrorelUserSettingKey.GetOrCreateKey(Entity.GetMappedDomainType().UserSettingCategory, UserSettingKey.Formula_ResultParametersWindow.Name);
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(windowUserSettingKey, 800, 600);
    }

    /// <summary>
    /// Only the entity and the inner view model change; WindowUserSetting and CloseCallback stay as
    /// they were.
    /// </summary>
    public void Refresh(TFormula entity, InputResultParametersViewModel<TFormula> inputResultParametersViewModel)
    {
        Entity = entity;
        InputResultParametersViewModel = inputResultParametersViewModel;
    }

    public override async Task OnDeactivated(bool close)
    {
        // A deactivation without closing leaves the callback in place; clearing it after the call
        // means one assignment runs at most once.
        if (close)
        {
            CloseCallback?.Invoke();
            CloseCallback = null;
        }

        await base.OnDeactivated(close);
    }
}
