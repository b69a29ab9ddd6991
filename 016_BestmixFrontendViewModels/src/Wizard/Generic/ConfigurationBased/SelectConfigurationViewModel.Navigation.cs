/*
 * Keeps the wizard's configuration choice in step with user settings and with the shared wizard
 * state. UseConfiguration reads and writes a JSON boolean in user settings. Turning it off clears
 * the grid ticks, starts closing the open configuration and resyncs the wizard pages.
 * SelectLastChosenConfiguration reselects the row whose id was stored earlier.
 * PersistToSharedState runs from UpdateState and on a closing deactivation; it awaits the pending
 * selection, remembers its id, and hands the configuration to SharedState after Hydrate fills in
 * preselected entity ids. EvaluatePage blocks moving on while configurations are enabled but none
 * is selected.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

public partial class SelectConfigurationViewModel
{
    /// <summary>
    /// Has no backing field, only the user setting under UseConfigurationKey, so a missing setting
    /// reads as false.
    /// </summary>
    public bool UseConfiguration
    {
        get
        {
            var settingValue = false;
            // The null-conditional access passes a null key when no key set was given, and only a
            // non-null returned string is parsed as JSON.
            var stringSettingValue = UserSettingsService.Data.GetValueForKey(_userSettingKeys?.UseConfigurationKey);
            if (stringSettingValue != null)
            {
                settingValue = stringSettingValue.FromJson<bool>();
            }
            return settingValue;
        }
        set
        {
            // Comparing with the stored value first keeps a repeated set from rewriting the
            // setting and rerunning the page sync below.
            if (UseConfiguration == value) return;
            UserSettingsService.Data.SetValueForKey(_userSettingKeys?.UseConfigurationKey, value.ToJson(), false);
            if (!value)
            {
                // Turning configurations off unticks every row and replaces the pending selection
                // task with a close whose result is null, so later GetSelectedConfiguration calls
                // yield no configuration.
                ConfigurationSelectionValues.ForEach(x => x.IsSelected = false);
                _selectedConfigurationTask = CloseSelectedConfiguration();
            }
            Wizard.TriggerPendingChanges();
            // The negated value is passed, so the argument is true exactly when configurations
            // were just turned off.
            Wizard.SyncPages(!value);
            SyncDynamicPages();
            OnUseConfigurationChanged();
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Restores the previous choice by looking up the stored id among the grid rows. A match is
    /// ticked and sent through the same path as a user tick, which opens it. An id with no row,
    /// such as the 0 written by CloseSelectedConfiguration when no row has that id, just clears all
    /// ticks.
    /// </summary>
    private async Task SelectLastChosenConfiguration(ISelectConfigurationUserSettingKeys userSettingKeys)
    {
        var valueFromSettings = UserSettingsService.Data.GetValueForKey(userSettingKeys?.ChosenConfigurationKey);
        if (valueFromSettings != null)
        {
            var lastChosenConfigurationId = valueFromSettings.FromJson<int>();
            var lastChosenConfiguration = ConfigurationSelectionValues.FirstOrDefault(x => x.Value.Id == lastChosenConfigurationId);
            if (lastChosenConfiguration == null)
            {
                ConfigurationSelectionValues.ForEach(x => x.IsSelected = false);
            }
            else
            {
                lastChosenConfiguration.IsSelected = true;
                await OnEntityIsSelectedEdited(lastChosenConfiguration);
            }
        }
    }

    public override async Task UpdateState()
    {
        await PersistToSharedState();
    }

    public override async Task OnDeactivated(bool close)
    {
        if (close)
        {
            await PersistToSharedState();
        }
        await base.OnDeactivated(close);
    }

    /// <summary>
    /// Uses the opened configuration when UseConfiguration is on and DefaultConfiguration
    /// otherwise. Only a non-null opened one is remembered in settings. SharedState is replaced and
    /// flagged as having pending changes only when the chosen configuration differs from the one it
    /// already holds.
    /// </summary>
    private async Task PersistToSharedState()
    {
        var selectedConfiguration = await GetSelectedConfiguration();
        var configuration = UseConfiguration ? selectedConfiguration : DefaultConfiguration;
        if (UseConfiguration && configuration != null)
        {
            UserSettingsService.Data.SetValueForKey(_userSettingKeys?.ChosenConfigurationKey, configuration.Id.ToJson(), false);
        }
        if (configuration != SharedState.Configuration)
        {
            SharedState.Configuration = Hydrate(configuration);
            SharedState.HasPendingChanges = true;
        }
    }

    /// <summary>
    /// Writes the entities the wizard was started with into the configuration's own id lists,
    /// changing the passed object in place and returning it. Main ids are cleared first when
    /// ShouldReplaceMainEntitiesFromConfig is set. An index receives ids only when its list is
    /// empty and the index is not driven by a selection or query definition. Example: main ids [7],
    /// replace flag on, MainIds [1,2], main index not selection-driven; the list becomes [1,2].
    /// </summary>
    private Configuration? Hydrate(Configuration? configuration)
    {
        if (_selectedEntitiesForConfiguration != null && configuration != null)
        {
            var mainEntityIds = configuration.GetEntityIdCollection(ConfigurationObjectIndex.Main).EntityIds;
            if (_selectedEntitiesForConfiguration.ContainsMainEntities)
            {
                if (mainEntityIds != null && _selectedEntitiesForConfiguration.ShouldReplaceMainEntitiesFromConfig)
                {
                    mainEntityIds.RemoveAll();
                }
                if (mainEntityIds.IsNullOrEmpty() && !configuration.IndexUsesSelectionOrQueryDefinition(ConfigurationObjectIndex.Main))
                {
                    mainEntityIds.AddRange(_selectedEntitiesForConfiguration.MainIds);
                }
            }

            var subEntityIds = configuration.GetEntityIdCollection(ConfigurationObjectIndex.Index2).EntityIds;
            if (_selectedEntitiesForConfiguration.ContainsSubEntities && subEntityIds.IsNullOrEmpty() && !configuration.IndexUsesSelectionOrQueryDefinition(ConfigurationObjectIndex.Index2))
            {
                subEntityIds.AddRange(_selectedEntitiesForConfiguration.SubIds);
            }
        }
        return configuration;
    }

    /// <summary>
    /// Errors is cleared on each call so an old message disappears once the choice is fixed; with
    /// configurations off the page always passes.
    /// </summary>
    public override async Task<bool> EvaluatePage()
    {
        Errors.Clear();
        var selectedConfiguration = await GetSelectedConfiguration();
        var canContinue = !UseConfiguration || selectedConfiguration != null;
        if (!canContinue)
        {
            Errors.Add(BestmixToken.UILabel_YouNeedToSelectAConfiguration);
        }
        return canContinue;
    }

    /// <summary>
    /// Adds the page to the save-configuration plugin before the wizard, placing it in the plugin's
    /// list by page index.
    /// </summary>
    private async Task AddSelectionPage<T>(SelectWithListControlViewModel<T> selectionViewModel, int pageIndex) where T : class, IListObject, new()
    {
        if (Wizard is IWizardContext wizardContext)
        {
            AddToSaveConfigurationPlugin(wizardContext, selectionViewModel, pageIndex);
        }
        await Wizard.RegisterPage(selectionViewModel, pageIndex);
    }

    /// <summary>
    /// The plugin entry is removed first because RemoveFromSaveConfigurationPlugin finds the page
    /// through the wizard, which it can do only while the page is still registered.
    /// </summary>
    private async Task RemoveSelectionPage<T>() where T : class, IListObject, new()
    {
        if (Wizard is IWizardContext wizardContext)
        {
            RemoveFromSaveConfigurationPlugin<SelectWithListControlViewModel<T>>(wizardContext);
        }
        await Wizard.UnregisterPage<SelectWithListControlViewModel<T>>();
    }
}
