/*
 * Final page of a data migration wizard. On finish it logs on to a separate migration API and runs
 * each chosen item from the selection page through a facade bound to that client, one after
 * another. It then logs off, saves the collected progress text to a log file and clears the local
 * API cache. Items report through LogProgress and LogError, which append to ProgressText and raise
 * a change notification. A flag blocks a second run until the page is activated again.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Session;
using Bestmix.Business.Helpers;
using Bestmix.Domain.Blobs;
using Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems;
using Bestmix.Frontend.ViewModels.Helpers;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.DataMigration;

public class DataMigrationRelationsViewModel : WizardPageViewModelBase, IWizardFinisher, IHasProgressNotification
{
    /// <summary>
    /// Resolved in OnInitialized; OnFinish reads its items, so initialization must come first.
    /// </summary>
    private DataMigrationSelectionViewModel _importSelectionViewModel;

    /// <summary>
    /// Cleared on every activation and set only after a run completes, so a repeated Finish shows
    /// the already-migrated dialog instead of importing again.
    /// </summary>
    private bool _alreadyFinished;

    public string ProgressText
    {
        get;
        set
        {
            // Ordinal equality skips the change notification when the text is identical.
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(ProgressText));
        }
    }

    public override NorrorelTranslateToken DisplayToken => Domain.TranslateTokens.BestmixToken.UILabel_Processing;
    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        _importSelectionViewModel = Wizard.GetPage<DataMigrationSelectionViewModel>();
    }

    public override Task OnActivated()
    {
        // Reaching this page enables Finish and resets the run flag, so coming back to it allows a
        // new import.
        Wizard.IsFinishEnabled = true;
        _alreadyFinished = false;
        return base.OnActivated();
    }

    public override Task<bool> OnLeave(WizardPageDirection direction)
    {
        // Leaving backwards disables Finish; leaving is never refused.
        if (direction == WizardPageDirection.Previous)
        {
            Wizard.IsFinishEnabled = false;
        }

        return Task.FromResult(true);
    }

    public void LogProgress(string message)
    {
        // Each message ends with a space and a newline; a null ProgressText concatenates as empty,
        // so the first call yields just the message.
        ProgressText = ProgressText + message + " " + Environment.NewLine;
    }

    public void LogError(string message)
    {
        ProgressText = ProgressText + "[ERROR] " + message + " " + Environment.NewLine;
    }

    public virtual async Task<bool> OnFinish()
    {
        if (_alreadyFinished)
        {
            DialogProvider.ShowHideableDialog(this, Domain.TranslateTokens.BestmixToken.UiLabel_WizardMigration, Domain.TranslateTokens.BestmixToken.MsgBox_AlreadyMigrated, Domain.TranslateTokens.BestmixToken.MsgBox_MigrationCompleted, MsgBoxButton.OK, MsgBoxImage.Information);
            return false;
        }

        var startTime = NorrorelDateTime.UtcNow.ToLocalTime();

        // Clears output from any earlier run, so the log file holds only this run.
        ProgressText = string.Empty;

        LogProgress(Domain.TranslateTokens.BestmixToken.UiLabel_DataMigration_ImportingStarted.TokenTranslatedValue + " " + startTime.ToString("HH:mm:ss"));

        // Logon sits outside the try, so the finally block only runs once a logged-on client
        // exists.
        var bx3MigrationApiClient = await CreateBx3MigrationApiClientAndLogon();

        try
        {
            var viewModelFacade = new DataMigrationViewModelFacade(this.Wizard, bx3MigrationApiClient);

            using (WaitCursor.CreateWaitCursor(false))
            {
                using (new BusyIndicator(this))
                {
                    // An item runs if it is checked, or if it has no checkbox and is
                    // related-selected. For example, IsSelected false, IsRelatedSelected true and
                    // ShowCheckBox false means it is included. Items are awaited in list order.
                    var importItems = _importSelectionViewModel.DataMigrationItems.Where(x => x.IsSelected || (x.IsRelatedSelected && !x.ShowCheckBox));

                    foreach (var dataMigrationItem in importItems)
                    {
                        await dataMigrationItem.DoDataMigration(viewModelFacade);
                    }
                }
            }
        }
        finally
        {
            // Ends the migration session even when an item throws; the exception then skips the
            // log file, the cache reset and the flag.
            await bx3MigrationApiClient.Logoff();
        }

        var endTime = NorrorelDateTime.UtcNow.ToLocalTime();

        LogProgress(Domain.TranslateTokens.BestmixToken.UiLabel_DataMigration_ImportingFinished.TokenTranslatedValue + " " + endTime.ToString("HH:mm:ss"));

        DialogProvider.ShowHideableDialog(this, Domain.TranslateTokens.BestmixToken.UiLabel_WizardMigration, Domain.TranslateTokens.BestmixToken.MsgBox_MigrationCompleted, Domain.TranslateTokens.BestmixToken.UiLabel_WizardMigration, MsgBoxButton.OK, MsgBoxImage.Information);

        // The path is derived from "Migration" and the start time; WriteAllText replaces any
        // existing file with that name.
        var logFile = LogFileHelper.GetLogAppDataFilePath("Migration", startTime);

        System.IO.File.WriteAllText(logFile, ProgressText);

        // Dropping cached data means later reads fetch what the migration wrote.
        ApiClient.InvalidateAllCache();

        _alreadyFinished = true;

        return false;
    }

    private async Task<INorrorelApiClient> CreateBx3MigrationApiClientAndLogon()
    {
        // The new context copies the authentication client, language, time zone and dataset from
        // the current one; its Session is set only after logon succeeds.
        var decryptedClientContext = new NorrorelClientContext();

        var dataMigrationSettings = Wizard.GetPage<DataMigrationSettingsViewModel>().DataMigrationSettings;

        decryptedClientContext.AuthenticationClient = this.ClientContext.AuthenticationClient;
        decryptedClientContext.CurrentDataLanguageId = this.ClientContext.CurrentDataLanguageId;
        decryptedClientContext.CurrentTimeZoneId = this.ClientContext.CurrentTimeZoneId;
        decryptedClientContext.WorkingDataset = this.ClientContext.WorkingDataset;

        // Create BestmixApiClient for migration source jaldatia3
        var environmentTarget= new Norrorel.Framework.ApiClient.Proxies.EnvironmentTarget(dataMigrationSettings.MigrationApiUrl, dataMigrationSettings.MigrationEnvironmentCode, NorrorelApplication.CurrentApplication.IsLegacyEnvironment);

        // Builds the client over the copied context and the target made from the settings page's
        // URL and environment code.
        var bx3MigrationApiClient = new global::Bestmix.ApiClient.BestmixApiClient(decryptedClientContext, new(), new(), null, null, environmentTarget);

        // Logs on with the current session's tenant and tenant GUID and the operating system user
        // name.
        var session = await bx3MigrationApiClient.Logon(new Norrorel.Framework.Authentication.LoginContext(this.ClientContext.Session.Tenant, this.ClientContext.Session.TenantGuid, null, Environment.UserName));

        decryptedClientContext.Session = session;

        return bx3MigrationApiClient;
    }

    /// <summary>
    /// The go-to-finish label reuses the page title, Finish shows the Import label, and FinishFast
    /// stays false.
    /// </summary>
    public NorrorelTranslateToken GoToFinishButtonText => DisplayToken;

    public NorrorelTranslateToken FinishButtonText => Domain.TranslateTokens.BestmixToken.Button_Import;

    public bool FinishFast => false;
}
