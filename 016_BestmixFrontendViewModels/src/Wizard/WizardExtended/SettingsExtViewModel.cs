/*
 * Provides a reusable settings page for the extended wizard that hosts a
 * ConfigurationSettingsViewModel bound to the shared configuration. The child view model is
 * refreshed on activation only while this page has pending changes, and any edits made in it are
 * passed on through the shared pending-changes flag in UpdateState. On deactivation the settings
 * are saved as JSON to the user settings when a key was supplied. EvaluatePage combines
 * ConfigurationValidator results with the child's own settings errors.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Caliburn.Micro;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.WizardExtended;

public class SettingsExtViewModel : WizardExPageViewModelBase {
    /// <summary>
    /// Stays null until OnInitialized builds it with the parameter list from the API.
    /// </summary>
    private IValidator _validator;
    /// <summary>
    /// Optional, and when null the settings are not written to the user settings on leaving the
    /// page.
    /// </summary>
    private readonly NorrorelUserSettingKey _settingsKey;
    protected readonly ISharedConfiguration SharedState;

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Settings;

    private ConfigurationSettingsViewModel _configurationSettingsViewModel;
    public ConfigurationSettingsViewModel ConfigurationSettingsViewModel {
        get => _configurationSettingsViewModel; private set {
            if (Equals(_configurationSettingsViewModel, value)) return;
            _configurationSettingsViewModel = value;
            this.OnPropertyChanged(nameof(ConfigurationSettingsViewModel));
        }
    }

    public SettingsExtViewModel(ISharedConfiguration sharedState, NorrorelTranslateToken headerToken, NorrorelUserSettingKey settingsKey = null) {
        SharedState = sharedState;
        Header = headerToken;
        ConfigurationSettingsViewModel = new ConfigurationSettingsViewModel(this, sharedState, false);
        _settingsKey = settingsKey;
    }

    public override async Task OnInitialized() {
        // The guard keeps repeated initialization from loading the parameters again and creating a
        // second validator.
        if (_validator == null) {
            var parameters = await ApiClient.GetListObjects<ListParameter>();
            _validator = new ConfigurationValidator(this, parameters);
        }
    }

    public override async Task OnActivated() {
        // Uses this page's own flag, so the child is refilled from the current shared
        // configuration only after a change and the flag is then cleared.
        if (HasPendingChanges) {
            ConfigurationSettingsViewModel.Entity = SharedState.Configuration;
            await ConfigurationSettingsViewModel.OnInitialized();
            await ConfigurationSettingsViewModel.FillFieldsForWizard();

            HasPendingChanges = false;
        }
    }

    public override Task UpdateState() {
        // An edit made in the child marks the shared state so that later pages reload. The child's
        // dirty flag is reset so the same edit is not reported twice.
        if (ConfigurationSettingsViewModel.IsDirty) {
            SharedState.HasPendingChanges = true;
            ConfigurationSettingsViewModel.IsDirty = false;
        }

        return Task.CompletedTask;
    }

    public override Task OnDeactivated(bool close) {
        if (_settingsKey != null) {
            // The whole Settings object is serialized and stored under the key's name.
            UserSettingsService.Data.SetValueForKey(_settingsKey.Name, SharedState.Configuration.Settings.ToJson(), false);
        }
        return base.OnDeactivated(close);
    }

    public override Task<bool> OnBeforeTryFinishFast() {
        // Fast finishing is allowed only when a configuration exists.
        return Task.FromResult(SharedState.Configuration != null);
    }

    public override async Task<bool> EvaluatePage() {
        if (!await base.EvaluatePage()) return false;
        ConfigurationSettingsViewModel.Entity = SharedState.Configuration;
        Errors.Clear();

        // The validator runs only while the page is active, but the child's settings errors are
        // always added to the result.
        if (IsActive)
            await _validator.Validate(SharedState.Configuration);

        Errors.AddRange(ConfigurationSettingsViewModel.GetSettingsValidationErrors());

        return !Errors.Any();
    }

    public override Task Cleanup() {
        // Null-conditional because the validator exists only after OnInitialized has run.
        _validator?.Dispose();
        return base.Cleanup();
    }
}
