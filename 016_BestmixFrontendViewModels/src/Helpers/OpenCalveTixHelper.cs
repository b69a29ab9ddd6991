/*
 * Fetches CalveTix data through an API function and picks one of three paths from it. An invalid
 * connector URL shows a warning. A legacy API opens the URL that a second function returns.
 * Otherwise a magic link is sent through the CalveTix API client to the logged-in user's CalveTix
 * id. Every branch that is not a legacy API ends with a message box, and configuration problems
 * are reported as warnings instead of exceptions.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.CalveTix;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using NorrorelToken = Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken;

namespace Bestmix.Frontend.ViewModels.Helpers;

/// <summary>
/// Opens the CalveTix platform for an entity. Legacy API setups open a URL in a process; newer
/// ones email a login link.
/// </summary>
internal static class OpenCalveTixHelper
{
    internal static async Task OpenCalveTix<T>(
        EditViewModelBase<T> viewModel,
        ApplicationSettings applicationSettings
    ) where T : class, IDomainObject
    {
        // An empty environment skips the server call. The default data object's flags then choose
        // the branch.
        var calveTixData = applicationSettings.CalveTixEnvironment.IsNullOrEmpty()
            ? new CalveTixData()
            : await viewModel.ExecuteFunction<CalveTixData>(
                ApiFunction.GetCalveTixData,
                domainType: BestmixDomainType.Recipe);

        // Every message box below uses this as its default result.
        const MsgBoxResult okResult = MsgBoxResult.OK;

        if (!calveTixData.IsConnectorUrlValid)
        {
            viewModel.DialogProvider.ShowMessageBox(
                viewModel,
                BestmixToken.ErrMsg_CalveTixUrlNotConfiguredProperly,
                NorrorelToken.MsgBox_CalveTixConfigurationIssueTitle,
                MsgBoxButton.OK,
                MsgBoxImage.Warning,
                false,
                false,
                okResult);
        }
        else if (calveTixData.IsLegacyApi)
        {
            // The URL function receives the entity and a hashed IP address string as its only
            // argument.
            var functionResponse = await viewModel.ExecuteFunction
            (
                ApiFunction.GetCalveTixUrl,
                viewModel.Entity,
                new FunctionArgument().WithString(RationProjectHelper.GetHashedIpAddress())
            );
            // A failed response ends the method silently, with no message shown.
            if (functionResponse.Success)
            {
                NorrorelProcess.Start(functionResponse.Result!.String!);
            }
        }
        else
        {
            // The organization id must parse as a Guid. Any other value, including null, leads to
            // the not-configured warning.
            if(Guid.TryParse(applicationSettings.CalveTixOrganizationId, out var organizationId))
            {
                // The logged-in user is taken from the domain object cache by the session's user
                // id.
                var loggedInUser = await viewModel.SharedBusinessServices.DomainObjectCache.Cache<User>(viewModel.ClientContext.Session.LoggedInUserId);

                // The CalveTix user id is per environment. The environment is non-null here,
                // because an empty one leads to default data.
                var CalveTixUserId = loggedInUser.GetCalveTixUserId(applicationSettings.CalveTixEnvironment!);
                // A user without an id for this environment gets a warning, and no link is sent.
                if(CalveTixUserId == null)
                {
                    viewModel.DialogProvider.ShowMessageBox(
                        viewModel,
                        BestmixToken.ErrMsg_CalveTixLogInButton_UserMissing,
                        NorrorelToken.MsgBox_CalveTixConfigurationIssueTitle,
                        MsgBoxButton.OK,
                        MsgBoxImage.Warning,
                        false,
                        false,
                        okResult
                    );
                    return;
                }
                // The client is disposed when the method returns. The API key is assumed non-null
                // at this point.
                using var client = new CalveTix.ApiClient.CalveTixApiClient(calveTixData.ConnectorUrl , calveTixData.ApiKey!);
                await client.SendMagicLink(organizationId , CalveTixUserId.Value);
                // The confirmation is shown only after SendMagicLink completes, and names the user
                // by their code.
                viewModel.DialogProvider.ShowMessageBox(
                    viewModel,
                    NorrorelToken.MsgBox_CalveTixLogInLinkSent.WithParams(loggedInUser.Code),
                    BestmixToken.MsgBox_Success,
                    MsgBoxButton.OK,
                    MsgBoxImage.Warning,
                    false,
                    false,
                    okResult
                );
            }
            else
            {
                viewModel.DialogProvider.ShowMessageBox(
                    viewModel,
                    BestmixToken.ErrMsg_CalveTixNotConfiguredProperly,
                    NorrorelToken.MsgBox_CalveTixConfigurationIssueTitle,
                    MsgBoxButton.OK,
                    MsgBoxImage.Warning,
                    false,
                    false,
                    okResult);
            }
        }
    }
}
