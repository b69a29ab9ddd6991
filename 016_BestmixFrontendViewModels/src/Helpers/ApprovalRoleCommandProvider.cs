/*
 * These static helpers change which users belong to an approval-role row, where the row is keyed
 * either by a site or by an animal type. SelectUsers opens a user-selection dialog, compares the
 * chosen users with the row's current users, and sends add and remove calls through the view
 * model. Only after that does it replace the row's list. ClearUsers follows the same path,
 * comparing against an empty list. Both methods work only on rows of these two generic types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.FunctionArguments.ApprovalRoles;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Management;

namespace Bestmix.Frontend.ViewModels.Helpers;

public static class ApprovalRoleCommandProvider
{
/// <summary>
/// Any other row type, or null, falls through the switch and nothing happens.
/// </summary>
public static async Task SelectUsers(ApprovalRoleUsersViewModel viewModel, object row)
{
    switch (row)
    {
        case ApprovalRoleRow<ListSite> siteRow:
            {
                var selectedUsers = await GetUsersFromSelection(viewModel, siteRow.Users);
                // The row's list is replaced only after both server calls finish. If a call
                // throws, the row keeps its old users.
                await AddOrRemoveUsers(viewModel, siteRow.Users, selectedUsers, siteRow.Entity.Id, null);
                siteRow.Users = selectedUsers;
                break;
            }
        case ApprovalRoleRow<ListAnimalType> animalTypeRow:
            {
                var selectedUsers = await GetUsersFromSelection(viewModel, animalTypeRow.Users);
                await AddOrRemoveUsers(viewModel, animalTypeRow.Users, selectedUsers, null, animalTypeRow.Entity.Id);
                animalTypeRow.Users = selectedUsers;
                break;
            }
    }      
}

public static async Task ClearUsers(ApprovalRoleUsersViewModel viewModel, object row)
{
    switch (row)
    {
        case ApprovalRoleRow<ListSite> siteRow:
            // Comparing against an empty list marks every current user as removed, so only the
            // remove call can be sent.
            await AddOrRemoveUsers(viewModel, siteRow.Users, [], siteRow.Entity.Id, null);
            siteRow.Users = [];
            break;
        case ApprovalRoleRow<ListAnimalType> animalTypeRow:
            await AddOrRemoveUsers(viewModel, animalTypeRow.Users, [], null, animalTypeRow.Entity.Id);
            animalTypeRow.Users = [];
            break;
    }
}

/// <summary>
/// Users are compared by Id. For example, current {1,2} and selected {2,3} give added {3} and
/// removed {1}. Callers set exactly one of siteId or animalTypeId, and the null one is sent as 0.
/// Adds are sent before removes, and an empty difference sends no request.
/// </summary>
private static async Task AddOrRemoveUsers(ApprovalRoleUsersViewModel viewModel, List<ListUser> currentUsers, List<ListUser> selectedUsers, int? siteId, int? animalTypeId)
{
    var addedUsers = selectedUsers.Where(su => currentUsers.All(cu => cu.Id != su.Id)).ToList();
    var removedUsers = currentUsers.Where(cu => selectedUsers.All(su => su.Id != cu.Id)).ToList();

    if (addedUsers.Count != 0)
    {
        var arg = new ApprovalRoleUsersArg
        {
            UserIds = addedUsers.Select(x => x.Id).ToList(),
            SiteId = siteId ?? 0,
            AnimalTypeId = animalTypeId ?? 0
        };

        await viewModel.ExecuteFunction(ApiFunction.ApprovalRoleAddUsers, viewModel.Entity, arg);
    }

    if (removedUsers.Count != 0)
    {
        var args = new ApprovalRoleUsersArg
        {
            UserIds = removedUsers.Select(x => x.Id).ToList(),
            SiteId = siteId ?? 0,
            AnimalTypeId = animalTypeId ?? 0
        };

        // Removal wraps the single site or animal-type argument in a one-element list.
        var arg = new ApprovalRoleRemoveUsersArg
        {
            UserArgs = [args]
        };

        await viewModel.ExecuteFunction(ApiFunction.ApprovalRoleRemoveUsers, viewModel.Entity, arg);
    }          
}

/// <summary>
/// A cancelled dialog returns savedEntities itself, so the later comparison finds no difference and
/// sends nothing. Unwrap is needed because InvokeAsync of an async lambda yields a nested task.
/// </summary>
private static async Task<List<ListUser>> GetUsersFromSelection(ViewModelBase viewModel, List<ListUser> savedEntities)
{
    return await Dispatcher.CurrentDispatcher.InvokeAsync(async () =>
        {
            var dlg = new SelectUsersDialogViewModel(NorrorelImage.User, BestmixToken.UiLabel_Users, UserSettingKey.ApprovalRole_Edit_SelectUsers, BestmixToken.UiLabel_RemoveUsers, savedEntities);
            return await viewModel.DialogProvider.ShowDialog(dlg, viewModel)
                ? dlg.Users.ToList()
                : savedEntities;
        }).Task.Unwrap();
}
}
