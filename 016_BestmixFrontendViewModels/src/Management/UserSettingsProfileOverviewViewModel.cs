/*
 * Adds pull and push buttons to the user-settings-profile overview, both in group 30. Pull is
 * enabled by HasAccessUpdate and push by HasAccessRead, and each button is shown only with its own
 * function permission. Pull saves settings through UserSettingsService, waits for its dialog to
 * close and then refreshes the list. Push only opens its dialog.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.Classes.Grid;
using BestmixOverviewViewModel = Bestmix.Frontend.ViewModels.Common.BestmixOverviewViewModel<Bestmix.Domain.ListObjects.ListUserSettingsProfile>;
using Task = System.Threading.Tasks.Task;
using DomainObjectFunctionPermissions = Bestmix.Domain.DomainObjectFunctionPermissions;

namespace Bestmix.Frontend.ViewModels.Management;

[UseViewFrom(typeof(OverviewViewModel<ListUserSettingsProfile>))]
public class UserSettingsProfileOverviewViewModel : BestmixOverviewViewModel
{
    /// <summary>
    /// The generic Task is written fully qualified because the file's Task alias names only the
    /// non-generic type and System.Threading.Tasks is not imported.
    /// </summary>
    protected override async System.Threading.Tasks.Task<NorrorelMenuItemGroupCollection> CreateGroupedButtons()
    {
        var groupedButtons = await base.CreateGroupedButtons();
        groupedButtons
            .AddToSpecificGroup(30, new NorrorelMenuButton(
                    BestmixToken.Button_UserSettingsProfile_Pull, BestmixImage.LoadUserSettings,
                    CommandBuilder.CreateAsync(PullUserSettingsProfile), () => HasAccessUpdate, 95, false)
                .WithIsVisible(Permissions.HasFunctionPermission(DomainObjectFunctionPermissions
                    .BestmixFunctionPermission.UserSettingsProfile_PullUserSettings)))
            .AddToSpecificGroup(30, new NorrorelMenuButton(
                    BestmixToken.Button_UserSettingsProfile_Push, BestmixImage.SaveUserSettings,
                    CommandBuilder.Create(PushUserSettingsProfile), () => HasAccessRead, 97, false)
                    .WithIsVisible(Permissions.HasFunctionPermission(DomainObjectFunctionPermissions
                        .BestmixFunctionPermission.UserSettingsProfile_PushUserSettings)));

        return groupedButtons;
    }

    /// <summary>
    /// Settings are saved before the dialog opens. Because the dialog is awaited, RefreshData runs
    /// only after it closes. The `as` cast yields null when SelectedItem is not a
    /// ListUserSettingsProfile, and that null is passed on to the dialog.
    /// </summary>
    public async Task PullUserSettingsProfile()
    {
        await UserSettingsService.SaveUserSettings();
        await DialogProvider.ShowDialog(
            new UserSettingsProfilePullViewModel(SelectedItem as ListUserSettingsProfile), this);
        await RefreshData(true, true);
    }

    /// <summary>
    /// Unlike pull, this dialog is not awaited and no refresh follows it.
    /// </summary>
    public void PushUserSettingsProfile()
    {
        DialogProvider.ShowDialog(new UserSettingsProfilePushViewModel(SelectedItem as ListUserSettingsProfile), this);
    }
}
