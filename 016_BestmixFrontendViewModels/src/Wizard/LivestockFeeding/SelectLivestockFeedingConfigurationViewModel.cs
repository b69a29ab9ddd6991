/*
 * Runs the wizard page where the user picks one livestock feeding configuration from the list
 * passed to the constructor. OnInitialized fills the selectable rows, builds the grid and the
 * folder navigation, and reselects the configuration id saved in user settings. A checked row is
 * opened through ApiClient, any earlier one is closed, and the InitializeLivestockFeeding function
 * runs before the wizard syncs its pages. PersistToSharedState saves the chosen id and hands the
 * opened configuration to SharedState, adding preselected entity ids when it does so. EvaluatePage
 * lets the wizard continue only while a configuration is open.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Classes.WizardEx;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos;

#endregion

namespace Bestmix.Frontend.ViewModels.Wizard.LivestockFeeding
{
  // 1. Select Configuration
  public class SelectLivestockFeedingConfigurationViewModel : WizardExPageViewModelBase
  {
    /// <summary>
    /// The rows, the folder navigation and the restored selection all come from this list, and it
    /// is used only when HasConfigurations is true.
    /// </summary>
    private readonly List<ListConfiguration> _configurations;
    /// <summary>
    /// Null when the two-argument constructor is used, and then Hydrate returns the configuration
    /// unchanged.
    /// </summary>
    private readonly SelectedEntitiesForConfiguration _selectedEntitiesForConfiguration;
    /// <summary>
    /// Holds the fully opened Configuration, not the list row, and is null while no row is checked.
    /// </summary>
    private Configuration _selectedConfiguration;
    private NorrorelGridContext<SelectionValue<ListConfiguration>> _configurationSelectionGridContext;
    private FolderNavigationViewModel<ListConfiguration> _configurationFolderNavigation;
    private IControlUserSetting _configurationNavigationUserSettings;
    private bool _displayExtendedDescriptionByDefault;
    private bool _displayIsPublic;
    private NorrorelUserSettingKey _configurationNavigationKey;

    public Configuration SelectedConfiguration
    {
      get => _selectedConfiguration;
      protected set
      {
        if (Equals(_selectedConfiguration, value))
          return;
        _selectedConfiguration = value;
        OnPropertyChanged(nameof(SelectedConfiguration));
      }
    }

    public ISharedLivestockFeeding SharedState { get; }

    /// <summary>
    /// Computed once in the constructor; when false, OnInitialized builds nothing, so the grid,
    /// navigation and navigation setting properties stay null.
    /// </summary>
    public bool HasConfigurations { get; }

    public NorrorelObservableCollection<SelectionValue<ListConfiguration>> ConfigurationSelectionValues { get; }

    public NorrorelGridContext<SelectionValue<ListConfiguration>> ConfigurationSelectionGridContext
    {
      get => _configurationSelectionGridContext;
      private set
      {
        if (Equals(_configurationSelectionGridContext, value))
          return;
        _configurationSelectionGridContext = value;
        OnPropertyChanged(nameof(ConfigurationSelectionGridContext));
      }
    }

    public FolderNavigationViewModel<ListConfiguration> ConfigurationFolderNavigation
    {
      get => _configurationFolderNavigation;
      private set
      {
        if (Equals(_configurationFolderNavigation, value))
          return;
        _configurationFolderNavigation = value;
        OnPropertyChanged(nameof(ConfigurationFolderNavigation));
      }
    }

    public IControlUserSetting ConfigurationNavigationUserSettings
    {
      get => _configurationNavigationUserSettings;
      private set
      {
        if (Equals(_configurationNavigationUserSettings, value))
          return;
        _configurationNavigationUserSettings = value;
        OnPropertyChanged(nameof(ConfigurationNavigationUserSettings));
      }
    }

    public override NorrorelTranslateToken DisplayToken { get; }

    public bool DisplayExtendedDescriptionByDefault
    {
      get => _displayExtendedDescriptionByDefault;
      set
      {
        if (_displayExtendedDescriptionByDefault == value)
          return;
        _displayExtendedDescriptionByDefault = value;
        OnPropertyChanged(nameof(DisplayExtendedDescriptionByDefault));
      }
    }

    public bool DisplayIsPublic
    {
      get => _displayIsPublic;
      set
      {
        if (_displayIsPublic == value)
          return;
        _displayIsPublic = value;
        OnPropertyChanged(nameof(DisplayIsPublic));
      }
    }

    public NorrorelUserSettingKey ConfigurationNavigationKey
    {
      get => _configurationNavigationKey;
      set
      {
        if (Equals(_configurationNavigationKey, value))
          return;
        _configurationNavigationKey = value;
        OnPropertyChanged(nameof(ConfigurationNavigationKey));
      }
    }

    public SelectLivestockFeedingConfigurationViewModel(ISharedLivestockFeeding sharedState, List<ListConfiguration> configurations)
      : this(sharedState, configurations, null)
    {

    }

    /// <summary>
    /// Throws on a null sharedState or configurations, but selectedEntitiesForConfiguration may be
    /// null.
    /// </summary>
    public SelectLivestockFeedingConfigurationViewModel(ISharedLivestockFeeding sharedState, List<ListConfiguration> configurations, SelectedEntitiesForConfiguration selectedEntitiesForConfiguration)
    {
      if (sharedState == null || configurations == null)
        throw new ArgumentNullException();
      SharedState = sharedState;
      DisplayToken = NorrorelDomainType.GetByType<ListConfiguration>().TranslateToken;
      _configurations = configurations;
      _selectedEntitiesForConfiguration = selectedEntitiesForConfiguration;
      Header = BestmixToken.Select_Configuration;
      HasConfigurations = !_configurations.IsNullOrEmpty();
      ConfigurationSelectionValues = new NorrorelObservableCollection<SelectionValue<ListConfiguration>>();
      DisplayExtendedDescriptionByDefault = false;
      // Read only when the grid is built in OnInitialized, so setting it afterwards does not add
      // or remove the Public column; the same holds for DisplayExtendedDescriptionByDefault.
      DisplayIsPublic = true;
      // Read once in OnInitialized, so changing the key after initialization does not reload the
      // navigation setting.
      ConfigurationNavigationKey = UserSettingKey.BatchProcessingConfigurationNavigation;
    }

    public override async Task OnInitialized()
    {
      await base.OnInitialized();
      // The order matters: the rows must exist before the grid reads them, and restoring the last
      // choice comes last because it looks up those rows and runs the full selection flow.
      if (HasConfigurations)
      {
        PopulateConfigurationSelectionValues(_configurations);
        ConfigurationSelectionGridContext = CreateConfigurationSelectionContext();
        ConfigurationFolderNavigation = CreateConfigurationFolderNavigation(_configurations);
        ConfigurationNavigationUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(ConfigurationNavigationKey);
        await SelectLastChosenConfiguration();
      }
    }

    private void PopulateConfigurationSelectionValues(List<ListConfiguration> configurations)
    {
      // Cleared first so a repeated call does not add duplicate rows.
      ConfigurationSelectionValues.Clear();
      foreach (ListConfiguration stSelectionList in configurations)
        ConfigurationSelectionValues.Add(new SelectionValue<ListConfiguration>(stSelectionList));
    }

    private NorrorelGridContext<SelectionValue<ListConfiguration>> CreateConfigurationSelectionContext()
    {
      NorrorelGridContext<SelectionValue<ListConfiguration>> context = new NorrorelGridContext<SelectionValue<ListConfiguration>>();
      // The Select column is editable and sends each edit to OnRowIsSelectedEdited, while its
      // per-row read-only state follows IsReadOnly, which that handler switches on during an open
      // to block further clicks.
      context.AddFieldCheckBox(NorrorelTranslateToken.Select, x => x.IsSelected, true, OnRowIsSelectedEdited).WithDynamicIsReadonly<SelectionValue<ListConfiguration>>(r => r.IsReadOnly);
      context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Value.Code);
      context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Value.DescriptionText);
      context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Value.ExtendedDescriptionText).WithIsVisible(DisplayExtendedDescriptionByDefault);
      if (DisplayIsPublic)
        context.AddFieldCheckBox(NorrorelTranslateToken.Field_Public, x => x.Value.IsPublic, false);
      // A delegate rather than a snapshot, so the grid always reads the current contents of the
      // collection.
      context.DynamicItems = () => ConfigurationSelectionValues;
      // Uses its own fixed key for the grid layout, separate from ConfigurationNavigationKey.
      context.UserSettings = (IControlUserSetting) CommonGridContexts.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.BatchProcessingConfigurationGrid);
      return context;
    }

    private FolderNavigationViewModel<ListConfiguration> CreateConfigurationFolderNavigation(List<ListConfiguration> configurations)
    {
      return new FolderNavigationViewModel<ListConfiguration>(configurations, ConfigurationFolderChanged);
    }

    private void ConfigurationFolderChanged(NorrorelTranslateToken norrorelTranslateToken, IFolder folder, IEnumerable<int> allFolderIds)
    {
      // A real folder (not null and HierarchicalId not -1) limits the rows to that folder's Id,
      // for example folder Id 7 shows only rows with FolderId 7; otherwise the rows of every id in
      // allFolderIds are shown.
      NorrorelFilter<SelectionValue<ListConfiguration>> norrorelFilter = folder != null && folder.HierarchicalId != -1 ? new NorrorelFilter<SelectionValue<ListConfiguration>>(x => x.Value.FolderId, new[] { folder.Id }) : new NorrorelFilter<SelectionValue<ListConfiguration>>(x => x.Value.FolderId, allFolderIds);
      // Relies on the grid context built in OnInitialized before the navigation that raises this
      // callback.
      ConfigurationSelectionGridContext.FixedFilter = norrorelFilter;
    }

    private async Task OnRowIsSelectedEdited(RowCellValue arg)
    {
      // Edits from rows of any other type are ignored.
      if (!(arg.CurrentRow is SelectionValue<ListConfiguration> entity))
        return;
      // Every row is locked before the await and unlocked afterwards, also when the open or close
      // throws.
      ConfigurationSelectionValues.ForEach(sv => sv.IsReadOnly = true);
      try
      {
        await OnEntityIsSelectedEdited(entity);
      }
      finally
      {
        ConfigurationSelectionValues.ForEach(sv => sv.IsReadOnly = false);
      }
    }

    private List<Task> _openConfigurationTasks = new List<Task>();
    protected virtual async Task OnEntityIsSelectedEdited(SelectionValue<ListConfiguration> selectionValue)
    {
      // Unchecks every other checked row, compared by Id, so at most one row stays checked.
      if (selectionValue.IsSelected)
        ConfigurationSelectionValues.Where(x => x.IsSelected && x.Value.Id != selectionValue.Value.Id).ForEach(x => x.IsSelected = false);
      // Waits for any open still running so that previousConfig below is the finished result and
      // opens and closes do not interleave.
      await Task.WhenAll(OpenConfigurationTasks);

      // Captured before the change so the old configuration can be closed once the new one is
      // open.
      Configuration previousConfig = SelectedConfiguration;
      if (!selectionValue.IsSelected)
      {
        SelectedConfiguration = null;
      }
      else
      {
        // The task is tracked in OpenConfigurationTasks while it runs and removed in the finally
        // block even when the open fails.
        Task<Configuration> openTask = ApiClient.Open<Configuration>(selectionValue.Value.Id);
        OpenConfigurationTasks.Add(openTask);
        try
        {
          SelectedConfiguration = await openTask;
        }
        finally
        {
          OpenConfigurationTasks.Remove(openTask);
        }
      }
      // The previous configuration is closed after the new one has opened, and also when the row
      // was only unchecked.
      if (previousConfig != null)
        await ApiClient.Close(previousConfig);
      if (SelectedConfiguration != null)
      {
        // The function runs only when a configuration is open, and the ration selection in the
        // shared state is then cleared.
        await ExecuteFunction(ApiFunction.InitializeLivestockFeeding, SelectedConfiguration, null);
        SharedState.LivestockRationSelection.Clear();
      }
      // Runs after both selection and deselection, so the other wizard pages see the changed
      // SelectedConfiguration.
      await Wizard.TriggerPendingChanges(null);
      await Wizard.SyncPages();
    }

    /// <summary>
    /// Protected so derived pages waiting on or adding opens use the same list.
    /// </summary>
    protected List<Task> OpenConfigurationTasks
    {
      get => _openConfigurationTasks;
      set
      {
        if (Equals(_openConfigurationTasks, value))
          return;
        _openConfigurationTasks = value;
        OnPropertyChanged(nameof(OpenConfigurationTasks));
      }
    }

    private async Task SelectLastChosenConfiguration()
    {
      // The value is the configuration Id as JSON, written by PersistToSharedState; it is null
      // when nothing has been stored.
      string jsonString = UserSettingsService.Data.GetValueForKey(UserSettingKey.LivestockFeeding_Wizard_SelectedConfiguration.Name);
      if (jsonString != null)
      {
        int lastChosenConfigurationId = jsonString.FromJson<int>();
        SelectionValue<ListConfiguration> selectionValue = ConfigurationSelectionValues.FirstOrDefault((Func<SelectionValue<ListConfiguration>, bool>) (x => x.Value.Id == lastChosenConfigurationId));
        // If the saved id is no longer in the list, all rows are unchecked and nothing is opened.
        if (selectionValue == null)
        {
          ConfigurationSelectionValues.ForEach(x => x.IsSelected = false);
        }
        else
        {
          // The row is checked in code and then goes through the same flow as a click, but without
          // the read-only locking that OnRowIsSelectedEdited adds.
          selectionValue.IsSelected = true;
          await OnEntityIsSelectedEdited(selectionValue);
        }
      }
    }

    public override async Task UpdateState()
    {
      PersistToSharedState();
      await Task.CompletedTask;
    }

    public override async Task OnDeactivated(bool close)
    {
      // Persists only when the page is closing, not on a simple page switch.
      if (close)
        PersistToSharedState();
      await base.OnDeactivated(close);
    }

    private void PersistToSharedState()
    {
      // The id is written only when something is selected, so clearing the selection keeps the
      // last stored id.
      if (SelectedConfiguration != null)
        UserSettingsService.Data.SetValueForKey(UserSettingKey.LivestockFeeding_Wizard_SelectedConfiguration.Name, SelectedConfiguration.Id.ToJson());
      // Compares references, so a newly opened instance of the same configuration still replaces
      // the shared one and marks pending changes.
      if (!ReferenceEquals(SelectedConfiguration, SharedState.Configuration))
      {
        SharedState.Configuration = Hydrate(SelectedConfiguration);
        SharedState.HasPendingChanges = true;
        int? feedingLivestockCustomerId = SharedState.Configuration?.Settings?.FeedingLivestockCustomerId;
        int? id = SharedState.Customer?.Id;
        // Equal only when both ids are null or both have the same value; for example a
        // configuration customer 5 against no shared customer counts as changed and clears the
        // ration selection.
        if (!(feedingLivestockCustomerId.GetValueOrDefault() == id.GetValueOrDefault() & feedingLivestockCustomerId.HasValue == id.HasValue))
        {
          SharedState.CustomerChanged = true;
          SharedState.LivestockRationSelection.Clear();
        }
      }
    }

    /// <summary>
    /// Changes the entity id collections of the given configuration in place and returns that same
    /// instance, or null unchanged.
    /// </summary>
    private Configuration Hydrate(Configuration configuration)
    {
      if (_selectedEntitiesForConfiguration != null && configuration != null)
      {
        NorrorelObservableCollection<int> entityIds1 = configuration.GetEntityIdCollection(ConfigurationObjectIndex.Main).EntityIds;
        if (_selectedEntitiesForConfiguration.ContainsMainEntities)
        {
          // When replacement is requested the main ids are removed first, so the preselected
          // MainIds then fill the empty collection; otherwise they are added only if the
          // collection was already empty.
          if (entityIds1 != null && _selectedEntitiesForConfiguration.ShouldReplaceMainEntitiesFromConfig)
            entityIds1.RemoveAll();
          if (entityIds1.IsNullOrEmpty())
            entityIds1.AddRange(_selectedEntitiesForConfiguration.MainIds);
        }
        NorrorelObservableCollection<int> entityIds2 = configuration.GetEntityIdCollection(ConfigurationObjectIndex.Index2).EntityIds;
        // Sub ids only fill an empty Index2 collection and never replace ids already present.
        if (_selectedEntitiesForConfiguration.ContainsSubEntities && entityIds2.IsNullOrEmpty())
          entityIds2.AddRange(_selectedEntitiesForConfiguration.SubIds);
      }
      return configuration;
    }

    public override async Task<bool> EvaluatePage()
    {
      // Cleared on each evaluation so the old message goes away once a configuration is selected.
      Errors.Clear();
      bool canContinue = SelectedConfiguration != null;
      if (!canContinue)
        Errors.Add(BestmixToken.UILabel_YouNeedToSelectAConfiguration);
      await Task.CompletedTask;
      return canContinue;
    }
  }
}
