/*
 * Chooses the login server implementation used at startup. When UseOnPremiseBackend is true, the
 * user picks an on-premise server in a dialog. Otherwise a cloud server is created: the legacy
 * variant if the current application reports a legacy environment, and the standard one if not.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Authentication;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Microsoft.Extensions.Configuration;

namespace Bestmix.Frontend.ViewModels.Startup.Authentication;

public class LoginServerSelector
{
    private readonly ILoginApiClient _loginApiClient;
    private readonly IDialogProvider _dialogProvider;
    private readonly INorrorelClientContext _clientContext;

    public LoginServerSelector(ILoginApiClient loginApiClient, IDialogProvider dialogProvider, INorrorelClientContext clientContext)
    {
        _loginApiClient = loginApiClient;
        _dialogProvider = dialogProvider;
        _clientContext = clientContext;
    }

    public async Task<ILoginServer> SelectLoginServer(IConfiguration configuration, string? previousUserName)
    {
        // A missing setting means cloud. A present value goes through Convert.ToBoolean, which
        // accepts only "true" or "false" (case-insensitive) and throws FormatException for
        // anything else.
        var useOnPremise = ConfigurationAppSettings.Get("UseOnPremiseBackend");
        if (useOnPremise != null && Convert.ToBoolean(useOnPremise))
        {
            // The dialog runs through the UI dispatcher, so this method can be called from another
            // thread; Invoke returns the inner task, which is then awaited.
            return await System.Windows.Application.Current.Dispatcher.Invoke(async () =>
            {
                var viewModel = new SelectOnPremiseBackendViewModel(configuration, previousUserName);
                await _dialogProvider.ShowDialog(viewModel);
                // The result is whatever the dialog left in OnPremiseLoginServer.
                return viewModel.OnPremiseLoginServer!;
            });
        }
        else
        {
            // If there is no current application, the environment counts as non-legacy.
            if (NorrorelApplication.CurrentApplication?.IsLegacyEnvironment ?? false)
            {
                return new CloudLoginServerLegacy(_loginApiClient, _clientContext, configuration);
            }

            return new CloudLoginServer(_loginApiClient, configuration);
        }
    }
}
