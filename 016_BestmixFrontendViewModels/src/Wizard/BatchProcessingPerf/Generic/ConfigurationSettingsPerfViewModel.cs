/*
 * Wizard page that lets the user edit the settings of the shared configuration and holds the
 * wizard back while those settings have validation errors. Editing is delegated to an embedded
 * ConfigurationSettingsViewModel whose Entity is pointed at SharedState.Configuration, and its
 * settings errors are copied into this page's Errors on evaluation, on finish and whenever a field
 * error is removed. OnInitialized must run before OnLeave or CanFinish, because it creates the
 * validator they call. UpdateState moves the embedded view model's dirty flag into the shared
 * state, and deactivation stores the settings as JSON under the optional user setting key.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Generic
{
    public class ConfigurationSettingsPerfViewModel : WizardIntermediateFinisherViewModel
    {
        /// <summary>
        /// Null until OnInitialized creates it, and disposed in Cleanup.
        /// </summary>
        private IValidator _validator;
        /// <summary>
        /// Optional, and when it is null the settings are not written to the user settings on
        /// deactivation.
        /// </summary>
        private readonly NorrorelUserSettingKey _settingsKey;

        public ISharedConfiguration SharedState { get; }

        private NorrorelTranslateToken _infoToken;

        public NorrorelTranslateToken InfoToken
        {
            get => _infoToken;
            set
            {
                if (Equals(_infoToken, value))
                    return;
                _infoToken = value;
                OnPropertyChanged(nameof(InfoToken));
            }
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Settings;

        public ConfigurationSettingsViewModel ConfigurationSettingsViewModel { get; }


        public ConfigurationSettingsPerfViewModel(ISharedConfiguration sharedState, NorrorelTranslateToken headerToken, NorrorelUserSettingKey settingsKey = null, NorrorelTranslateToken infoToken = null, Configuration defaultConfiguration = null) : base(sharedState, defaultConfiguration)
        {
            SharedState = sharedState;
            Header = headerToken;
            // The embedded view model gets this page and the shared state here, but its Entity is
            // only set later, in OnActivated, EvaluatePage or OnLeave.
            ConfigurationSettingsViewModel = new ConfigurationSettingsViewModel(this, sharedState, true);
            _settingsKey = settingsKey;
            InfoToken = infoToken;
        }

        public override async Task OnInitialized()
        {
            // The null check means the list parameters are fetched and the validator is built only
            // on the first initialization.
            if (_validator is null)
            {
                var canExecuteApiFunction = (ICanExecuteApiFunction)this;
                IList<ListParameter> listParameters = await ApiClient.GetListObjects<ListParameter>(null, false);
                _validator = new ConfigurationValidator(canExecuteApiFunction, listParameters, true);
            }

            // The handler is attached only when the configuration and its FieldErrors exist, and
            // Cleanup detaches it under the same check.
            if (SharedState.Configuration?.FieldErrors is not null)
            {
                SharedState.Configuration.FieldErrors.CollectionChanged += FieldErrorsChanged;
            }

            _validator.Subscribe(SharedState.Configuration);
        }

        private void FieldErrorsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only removals refresh Errors, so errors the user has cleared disappear at once,
            // while new errors appear at the next EvaluatePage or CanFinish.
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                Errors.Clear();
                Errors.AddRange(ConfigurationSettingsViewModel.GetSettingsValidationErrors());
                return;
            }
        }

        public override async Task OnActivated()
        {
            // The embedded view model is reloaded from the shared configuration only when this
            // page is flagged with pending changes, but its grids are rebuilt on every activation.
            if (HasPendingChanges)
            {
                ConfigurationSettingsViewModel.Entity = SharedState.Configuration;
                await ConfigurationSettingsViewModel.OnInitialized();
                await ConfigurationSettingsViewModel.FillFieldsForWizard();
                HasPendingChanges = false;
            }

            await ConfigurationSettingsViewModel.RebuildGrids();
        }

        public override Task UpdateState()
        {
            // The flag is reset after being copied, so a single edit marks the shared state as
            // having pending changes only once.
            if (ConfigurationSettingsViewModel.IsDirty is true)
            {
                SharedState.HasPendingChanges = true;
                ConfigurationSettingsViewModel.IsDirty = false;
            }

            return Task.CompletedTask;
        }

        public override Task OnDeactivated(bool close)
        {
            if (_settingsKey is not null)
            {
                // The settings are serialized to JSON and stored under the key's name.
                UserSettingsService.Data.SetValueForKey(_settingsKey.Name, SharedState.Configuration.Settings.ToJson());
            }

            return base.OnDeactivated(close);
        }

        public override async Task<bool> EvaluatePage()
        {
            if (await base.EvaluatePage() == false)
            {
                return false;
            }

            // When the embedded view model still points at another object, blocked list objects
            // are removed from the shared configuration, run synchronously, before the Entity is
            // switched over.
            if (!ReferenceEquals(ConfigurationSettingsViewModel.Entity, SharedState.Configuration))
            {
                AsyncHelpers.RunSync(() =>
                 {
                     return ConfigurationHelper.RemoveBlockedListObjectsNonWorkingCopy(
                         SharedState.Configuration,
                         ConfigurationSettingsViewModel);
                 });
            }

            ConfigurationSettingsViewModel.Entity = SharedState.Configuration;
            Errors.Clear();
            Errors.AddRange(ConfigurationSettingsViewModel.GetSettingsValidationErrors());

            // The page passes only when no settings errors were collected.
            return Errors.Any() == false;
        }

        public override async Task<bool> OnLeave(WizardPageDirection direction)
        {
            // Only when leaving downward is the embedded view model repointed, and the
            // configuration is validated only if this page is active.
            if (direction == WizardPageDirection.Down)
            {
                ConfigurationSettingsViewModel.Entity = SharedState.Configuration;

                if (IsActive)
                {
                    await _validator.Validate(SharedState.Configuration);
                }
            }


            return await base.OnLeave(direction);
        }

        /// <summary>
        /// Validation runs before the settings errors are collected, and it needs the validator
        /// created by OnInitialized.
        /// </summary>
        protected override async Task<bool> CanFinish()
        {
            Errors.Clear();
            await _validator.Validate(SharedState.Configuration);
            Errors.AddRange(ConfigurationSettingsViewModel.GetSettingsValidationErrors());

            return Errors.Any() == false;
        }

        public override Task Cleanup()
        {
            if (SharedState.Configuration?.FieldErrors is not null)
            {
                SharedState.Configuration.FieldErrors.CollectionChanged -= FieldErrorsChanged;
            }

            // The null-conditional call covers Cleanup running before OnInitialized has created
            // the validator.
            _validator?.Dispose();
            return base.Cleanup();
        }
    }
}
