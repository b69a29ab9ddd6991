/*
 * Adds behaviour to the user overview: a permission-gated button, a combined filter, and guards on
 * delete and copy. The button sends the selected user ids to an API function. The returned string
 * is read as a translate-token name and shown in a hideable dialog. Delete and copy fetch each
 * user's entitlements one call at a time. They stop at the first support user, so the base
 * operation runs only when the whole selection passes.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Helpers;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Management.Users;

/// <summary>
/// Overview of users, adding a button that creates or links the selected users on CalveTix and
/// blocking delete or copy when any selected user is a support user.
/// </summary>
public sealed class UserOverviewViewModel : BestmixOverviewViewModel<ListUser>
{
    /// <summary>
    /// The base buttons are kept, and the new button goes into the priority-50 group, which is
    /// created if absent; the HasAccessUpdate delegate is read on each call rather than fixed at
    /// creation.
    /// </summary>
    protected override async Task<NorrorelMenuItemGroupCollection> CreateGroupedButtons()
    {
        var menuItemGroupCollection = await base.CreateGroupedButtons();

        var calveTixAdminButton = new NorrorelMenuButton(BestmixToken.Button_UserInCalveTix, BestmixImage.CalveTixUser, CommandBuilder.CreateAsync(GetOrCreateSelectedUsersInCalveTix), () => HasAccessUpdate)
            .WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.User_UserInCalveTix));

        menuItemGroupCollection.GetOrCreateGroupWithPriority(50).Add(calveTixAdminButton);

        return menuItemGroupCollection;
    }

    private async Task GetOrCreateSelectedUsersInCalveTix()
    {
        // Both helpers are disposed in reverse order when the block ends, including when the call
        // throws.
        using (WaitCursor.CreateWaitCursor())
        using (new BusyIndicator(this))
        {
            // Ids are cast to int? to fit the IntList of the function argument.
            var selectedUserCodes = GetSelectedListObjects(true).Select(x => (int?)x.Id).ToList();

            // The users travel in the argument; the new User only serves as the call's domain
            // object.
            var response = await base.ExecuteFunction(ApiFunction.GetOrAddCalveTixUsers, new User(), new FunctionArgument { IntList = selectedUserCodes });

            if (response.Success)
            {
                var resultString = response.Result.String;

                // Nothing is shown when the call fails or returns no string.
                if (resultString != null)
                {
                    var messageOrToken = NorrorelTranslateToken.GetByName(resultString);

                    // Example: for the add-success name the token gains the translated plural user
                    // label as its parameter; any other name is shown without parameters.
                    if (resultString == BestmixToken.MsgBox_AddCalveTixUser_Success.Name ||
                        resultString == BestmixToken.MsgBox_UpdateCalveTixUser_Success.Name)
                    {
                        messageOrToken = new TokenWithParameters(messageOrToken).WithParameter(BestmixDomainType.User.TranslateTokenPlural.TokenTranslatedValue);
                    }

                    this.DialogProvider.ShowHideableDialog(
                        this,
                        BestmixDomainType.User.TranslateTokenPlural,
                        messageOrToken);
                }
            }
        }
    }

    protected override INorrorelFilter CreateOverviewFilter()
    {
        // The cast throws if the base filter is not a NorrorelFilter<ListUser>; the And
        // combination requires a user to match both filters.
        var filter = (NorrorelFilter<ListUser>)base.CreateOverviewFilter();
        var includeInactiveUserFilter = UserHelper.GetDefaultUserFilterWithInactive();

        return new NorrorelFilter<ListUser>(NorrorelBooleanOperator.And, [filter, includeInactiveUserFilter]);
    }

    public override async Task Delete()
    {
        foreach (var selectedListObject in await GetEntitiesToDelete())
        {
            // Only Code is copied, because IsSupportUser needs nothing else.
            User user = new()
            {
                Code = selectedListObject.Code
            };

            if (await IsSupportUser(user))
            {
                this.DialogProvider.ShowMessageBox(this,
                    BestmixToken.MsgBox_CannotDeleteSupportUser,
                    buttons: MsgBoxButton.Ok,
                    image: MsgBoxImage.Warning);

                // Returning here cancels the whole delete, so the other selected users are not
                // deleted either.
                return;
            }
        }

        await base.Delete();
    }

    public override async Task Copy()
    {
        // Copy checks the selected list objects, whereas Delete checks those returned by
        // GetEntitiesToDelete.
        var users = GetSelectedListObjects(true);

        foreach (var listUser in users)
        {
            User user = new()
            {
                Code = listUser.Code
            };

            if (await IsSupportUser(user))
            {
                this.DialogProvider.ShowMessageBox(this,
                    BestmixToken.MsgBox_CannotCopySupportUser,
                    buttons: MsgBoxButton.Ok,
                    image: MsgBoxImage.Warning);

                return;
            }
        }
        
        await base.Copy();
    }

    private async Task<bool> IsSupportUser(User user)
    {
        // The user code is passed as the string argument, and the result JSON is read as
        // UserEntitlements without checking Success.
        var response = await ExecuteFunction(ApiFunction.GetUserEntitlements, user, new FunctionArgument().WithString(user.Code));

        var userEntitlements = response.Result.Json.FromJson<UserEntitlements>();

        return userEntitlements.SupportUser;
    }
}
