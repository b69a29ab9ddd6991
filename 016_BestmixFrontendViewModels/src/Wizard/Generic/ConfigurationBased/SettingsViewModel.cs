using System.Collections.Specialized;
using System.Windows;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;
using Bestmix.Frontend.ViewModels.Wizard.ImportExport;

namespace Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

/// <summary>
/// Wizard settings step that edits the shared configuration, validates it, and optionally keeps its
/// settings as a user setting when the step is left.
/// </summary>
[Obsolete("This class is obsolete and should not be used anymore for new Setting view models!")]
public class SettingsViewModel : WizardIntermediateFinisherViewModel
{
    protected readonly ISharedConfiguration SharedState;

    /// <summary>
    /// This member is used for <see cref="Norrorel.Framework.UserSettings.IUserSettingsVault.SetValueForKey"/>
    /// </summary>
    private readonly NorrorelUserSettingKey? _settingsKey;
    private ConfigurationSettingsViewModel _configurationSettingsViewModel;
    /// <summary>
    /// Dieses Objekt dient als Dummy um das eigentliche Header Token nicht zu überschreiben
    /// Das wird genau dann gebraucht wenn ein Wizard die Settings für unterschiedliche Zwecke
    /// gebrauchen will. Dabei wird der normale Text mit den Metadaten wie "1/5 Import/Export" im Wizard
    /// überschrieben. Ein Button trennt dann diese Funktionalität. Der Text wird im Button mittig dargestellt.
    /// Das Binding geschieht in WizardNavigation.Settings.Header.
    /// Im Kontext von <see cref="INavigationAware"/> gäbe es zwei Interferenzen:
    /// 
    /// 1) Das Navigation System benutzt die Page.DisplayToken als Fallback Integer in den METCommandPages
    /// Das wiederum führt dann zu einer falschen Zuordnung des Folder.
    /// Als Lösungsansatz, um das Header Token zu ersetzen, wird das Token aber bereits in 
    /// Bestmix.Frontend.Main.Packages.Navigation.NavigationMenuFolder.NavigationMenuFolder ersetzt. 
    /// 
    /// 2) Zusätzlich würde dann das Binding die falschen Texte ins UI binden da fest auf DisplayToken gebunden wird.
    /// Das führt zu einer falschen Navigationsstruktur.
    /// </summary>
    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Settings;

    /// <summary>
    /// The settings view model is created before the key is stored; it only keeps a reference to
    /// this page and the shared state, so the order has no effect here.
    /// </summary>
    public SettingsViewModel(ISharedConfiguration sharedState, NorrorelTranslateToken headerToken, NorrorelUserSettingKey? settingsKey = null, Configuration? defaultConfiguration = null) : base(sharedState, defaultConfiguration)
    {
        SharedState = sharedState;
        Header = headerToken;
        ConfigurationSettingsViewModel = new ConfigurationSettingsViewModel(this, sharedState);
        _settingsKey = settingsKey;
    }

    public ConfigurationSettingsViewModel ConfigurationSettingsViewModel
    {
        get => _configurationSettingsViewModel;
        private set
        {
            // Reference equality check avoids raising PropertyChanged when the same instance is
            // assigned again.
            if (Equals(_configurationSettingsViewModel, value)) return;
            _configurationSettingsViewModel = value;
            OnPropertyChanged();
        }
    }

    private IValidator? _validator;
    /// <summary>
    /// The validator is built once on first initialization; later calls reuse it and only subscribe
    /// it to the current configuration again.
    /// </summary>
    public override async Task OnInitialized()
    {
        if (_validator is null)
        {
            var parameters = await ApiClient.GetListObjects<ListParameter>();
            _validator = new ConfigurationValidator(this, parameters);
        }

        // FieldErrors may be null, in which case no handler is attached and Cleanup detaches
        // nothing either.
        if (SharedState.Configuration is { FieldErrors: not null })
            SharedState.Configuration.FieldErrors.CollectionChanged += FieldErrorsChanged;
        _validator.Subscribe(SharedState.Configuration);
    }

    private void FieldErrorsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Only removals rebuild the error list, so errors clear in the UI as fields become valid;
        // additions are left to EvaluatePage and CanFinish.
        if (e.Action == NotifyCollectionChangedAction.Remove)
        {
            Errors.Clear();
            Errors.AddRange(ConfigurationSettingsViewModel.GetSettingsValidationErrors());
        }
    }

    public override async Task OnActivated()
    {
        // Fields are refilled only when the shared state reports changes; the flag is reset
        // afterwards so returning to this step keeps the user's edits.
        if (HasPendingChanges)
        {
            ConfigurationSettingsViewModel.Entity = SharedState.Configuration;
            await ConfigurationSettingsViewModel.OnInitialized();
            await ConfigurationSettingsViewModel.FillFieldsForWizard();
            HasPendingChanges = false;
        }
    }

    public override Task UpdateState()
    {
        // Moves the dirty flag from the settings view model into the shared state, so other steps
        // rebuild from the new settings; an import preview is also marked for refresh.
        if (ConfigurationSettingsViewModel.IsDirty)
        {
            SharedState.HasPendingChanges = true;
            ConfigurationSettingsViewModel.IsDirty = false;
            if (SharedState is ISharedImportExport sharedImportExport)
                sharedImportExport.RefreshPreviewImport = true;
        }
        return Task.CompletedTask;
    }

    public override Task OnDeactivated(bool close)
    {
        // Without a key, settings are not written to user settings; with one, the settings are
        // stored as JSON under the key's name every time the step is left.
        if (_settingsKey is not null)
        {
            UserSettingsService.Data.SetValueForKey(_settingsKey.Name, SharedState.Configuration.Settings.ToJson());
        }
        return base.OnDeactivated(close);
    }

    public override async Task<bool> EvaluatePage()
    {
        if (!await base.EvaluatePage())
            return false;
        
        // The entity is set again because another step may have replaced the shared configuration
        // since activation.
        ConfigurationSettingsViewModel.Entity = SharedState.Configuration;
        Errors.Clear();
        Errors.AddRange(ConfigurationSettingsViewModel.GetSettingsValidationErrors());
        await ConfigurationSettingsViewModel.ValidatePermissionIssues();
        
        // The page passes only when no settings validation errors remain.
        return Errors.Any() == false;
    }

    public override async Task<bool> OnLeave(WizardPageDirection direction)
    {
        if (direction == WizardPageDirection.BackWard)
        {
            ConfigurationSettingsViewModel.Entity = SharedState.Configuration;

            // Validation on going back runs only while this page is active, and relies on
            // OnInitialized having created the validator.
            if (IsActive)
                await _validator!.Validate(SharedState.Configuration);
        }

        return await base.OnLeave(direction);
    }

    protected override async Task<bool> CanFinish()
    {
        Errors.Clear();
        
        // Runs the validator first so its results are in place before the settings errors are
        // collected.
        await _validator!.Validate(SharedState.Configuration);
        Errors.AddRange(ConfigurationSettingsViewModel.GetSettingsValidationErrors());
        
        return Errors.Any() == false;
    }

    public override Task Cleanup()
    {
        // Detaches the handler added in OnInitialized, so the configuration does not keep this
        // page alive.
        if (SharedState.Configuration is { FieldErrors: not null })
            SharedState.Configuration.FieldErrors.CollectionChanged -= FieldErrorsChanged;
        _validator?.Dispose();
        return base.Cleanup();
    }
}
