/*
 * Adapts the generic code-change dialog for user entities by reusing the base dialog's view,
 * keeping its window setting under a user-specific key, limiting the new code to 255 characters,
 * and letting confirmation proceed only when the new code passes the email check.
 */
using NorrorelEnums = Bestmix.Domain.NorrorelEnums;
namespace Bestmix.Frontend.ViewModels.Management.Users;

using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.UserSettings.Controls;

using Bestmix.Domain;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;

using PropertyChanged;

using System.Threading.Tasks;

[UseViewFrom(typeof(ChangeCodeDialogViewModel<>))]
[AddINotifyPropertyChangedInterface]
public class UserChangeCodeDialogViewModel<TEntity> : ChangeCodeDialogViewModel<TEntity>
    where TEntity : class, IDomainObject
{
    /// <summary>
    /// The setting is fetched or created for the user change-code key, with 830 and the current
    /// Width handed through unchanged.
    /// </summary>
    protected override WindowUserSetting CodeDialogUserSetting => UserSettingsService.Controls
        .GetOrCreateUserSettingForWindow(NorrorelEnums.UserSettingKey.User_ChangeCodeDialog, 830, Width);

    public UserChangeCodeDialogViewModel(INorrorelViewModel parent, NorrorelImage overrideImage = null) : base(parent,
        overrideImage)
    {
    }

    public override async Task OnInitialized()
    {
        // Awaiting the base setup first means the NewCode field's MaxLength is changed only after
        // the base initialisation has finished.
        await base.OnInitialized();
        FormContext.GetField(nameof(NewCode)).MaxLength = 255;        
    }

    public override Task<bool> Confirm()
    {
        // An invalid email shows an error box on the parent and returns false without ever
        // reaching base.Confirm, while valid input defers entirely to the base.
        if (!ValidationHelper.IsEmailValid(NewCode))
        {
            DialogProvider.ShowMessageBox(_parent, BestmixToken.ErrMsg_InvalidEmail,
                NorrorelTranslateToken.UILabel_ChangeCode, MsgBoxButton.OK, MsgBoxImage.Error, false);
            return Task.FromResult(false);
        }

        return base.Confirm();
    }
}
