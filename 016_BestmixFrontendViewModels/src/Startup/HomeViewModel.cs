/*
 * Runs the home tab. It loads the UI languages and applies translations, then builds two
 * dashboards: a main one the user can edit, kept in user settings, and a fixed bottom row of
 * import, export and link tiles that depends on permissions. OnInitialized keeps a strict order:
 * fetch the languages, apply the interface language from the working data set (or en-US), move the
 * legacy tile layout over when the new dashboard setting is empty, then create the dashboard
 * contexts and refresh their tiles. Tile callbacks either open an overview (optionally filtered by
 * a query definition and opening an entity) or queue a task definition. Entering edit mode
 * snapshots the tiles so that cancel can restore them and pending-change checks can compare them.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Dashboard;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.Tracking;
using Norrorel.Framework.Translations;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Helpers.TaskDefinitions;
using Bestmix.Frontend.ViewModels.Startup.Tools;
using Bestmix.Frontend.ViewModels.Wizard.ImportExport;
using Caliburn.Micro;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DomainTypes = Bestmix.Domain.DomainTypes;

namespace Bestmix.Frontend.ViewModels.Startup
{
  /// <summary>
  /// Hosted under an ApplicationViewModel conductor, and receives working-data-set keys and entity
  /// notifications through the IHandle interfaces.
  /// </summary>
  public class HomeViewModel : ViewModelBase, IHasTabAutomationId,
                               IHandle<NorrorelWorkingDatasetKey>, IHandle<EntityNotification>
  {
    public NorrorelColor BackgroundColor
    {
      [DebuggerStepThrough] get
        => NorrorelColor.Grid_RowBackground;
    }

    /// <summary>
    /// Gets a string representing the version of the current application.
    /// </summary>
    public string ApplicationVersion
    {
      // Shows the version followed by the environment code in parentheses, e.g. version 5.2 in
      // environment PRD gives "5.2 (PRD)".
      [DebuggerStepThrough] get
        => $"{NorrorelApplication.CurrentApplication.Version} ({NorrorelApplication.CurrentApplication.EnvironmentCode})";
    }

    public override NorrorelTranslateToken DisplayToken
    {
      [DebuggerStepThrough] get
        => BestmixToken.UiLabel_Home;
    }

    private readonly TaskDefinitionActionExecutorFactory _taskDefinitionActionExecutorFactory;
    /// <summary>
    /// Runs the action of a task definition when the task manager dequeues the job that
    /// ExecuteTaskDefinition enqueued.
    /// </summary>
    private readonly TaskDefinitionActionHelper          _taskDefinitionActionHelper;

    private IList<UiLanguage> _allLanguages;
    private bool              _isDashBoardEdit;
    private NorrorelDashboardContext _mainDashboardContext;
    private NorrorelDashboardContext _fixedBottomDashboardContext;
    /// <summary>
    /// Copy of the main tiles taken by EditDashboard. EditDashboardCancel restores it and
    /// HasPendingChanges compares against it; it stays null until edit mode has been entered once.
    /// </summary>
    private NorrorelDashboardTileCollection _previousTiles;
    /// <summary>
    /// Starts with the edit-dashboard button token; the setter below raises change notification
    /// when it is replaced.
    /// </summary>
    private NorrorelTranslateToken _editDashboardToken = BestmixToken.Button_DashboardEdit;

    public IList<UiLanguage> AllLanguages
    {
      [DebuggerStepThrough] get
        => _allLanguages;

      set
      {
        // Skips both the assignment and PropertyChanged when the value is equal, so bindings are
        // not refreshed for nothing.
        if (Equals(_allLanguages, value))
        {
          return;
        }

        _allLanguages = value;
        OnPropertyChanged(nameof(AllLanguages));
      }
    }

    /// <summary>
    /// Null when the parent is not an ApplicationViewModel; StartApplication and Exit dereference
    /// it without a check.
    /// </summary>
    protected ApplicationViewModel Conductor
    {
      [DebuggerStepThrough] get
        => Parent as ApplicationViewModel;
    }

    /// <summary>
    /// The tab manager is read from main with a null-conditional, so a null main leaves TabManager
    /// null. The same main is still registered as the parent conductor.
    /// </summary>
    public HomeViewModel(ApplicationViewModel main)
      : base()
    {
      TabManager = main?.TabManager;
      SetParentConductor(main);

      _taskDefinitionActionExecutorFactory = new TaskDefinitionActionExecutorFactory(this);
      // Both helpers receive this view model as their context.
      _taskDefinitionActionHelper          = new(this);
    }

    public override async Task OnInitialized()
    {
      await base.OnInitialized();

      // The languages must be loaded before the lookup below, which searches this list.
      AllLanguages = await GetAllLanguages();

      WorkingDataSet wds               = new WorkingDataSet(ClientContext);
      // Matches on the language code stored as the interface language in the working data set for
      // this client context.
      UiLanguage     currentUiLanguage = AllLanguages.FirstOrDefault(x => x.Code == wds.InterfaceLanguageCode);

      // With no match (or an unknown stored code), it falls back to a UiLanguage that carries only
      // the code "en-US".
      if (currentUiLanguage == null)
      {
        currentUiLanguage = new UiLanguage
                            {
                              Code = "en-US",
                            };
      }

      // Translations are applied before the dashboards are built, because the bottom tiles take
      // their titles from TokenTranslatedValue when they are created.
      await ChangeLanguage(currentUiLanguage);

      try
      {
        // Reads the MainDashboard user setting as a tile collection. A null or empty result means
        // the user has no new-style dashboard yet.
        bool flag = UserSettingsService.Controls
                                       .GetOrCreateUserSetting(UserSettingKey.MainDashboard).SerializedValue.FromJson<NorrorelDashboardTileCollection>().IsNullOrEmpty();
        if (flag)
        {
          // Import old settings only if no new settings/tiles are found
          ImportOldDashboard();
        }
      }
      catch (Exception ex)
      {
        // Any failure while reading or migrating is tracked and swallowed, so ShowDashboard still
        // runs and the tab opens.
        NorrorelTracker.TrackException(ex);
      }

      ShowDashboard();
    }

    /// <summary>
    /// Opens a new tab with an application overview for the specified domain and optionally selects a query definition and an entity with that query.
    /// </summary>
    /// <param name="domain"></param>
    /// <param name="category"></param>
    /// <param name="queryDef"></param>
    /// <param name="entityToOpen"></param>
    private async void StartApplication(NorrorelDomainCategory category, NorrorelDomainType domainType = null, ListQueryDefinition queryDef = null, IListObject entityToOpen = null)
    {
      // Being async void, callers such as tile clicks return before the overview is open and
      // cannot observe its exceptions.
      IOverviewViewModel overview = await Conductor.ShowApplication(category, domainType);

      // Replaces any existing filters with the tile's query definition and selects the root
      // folder. Overviews without a filter control ignore the query definition.
      if (queryDef != null)
      {
        // Select the dashboard query definition
        IHasFilterControlViewModel overviewWithFilter = overview as IHasFilterControlViewModel;

        if (overviewWithFilter != null)
        {
          overviewWithFilter.FilterControlViewModel.ClearFilters();
          await overviewWithFilter.FilterControlViewModel.AddFilter(queryDef);
          overview.SelectRootFolder();
        }
      }

      // Requires the overview to implement ICanEditEntity, because the cast is direct and not an
      // as-cast.
      if (entityToOpen != null)
      {
        // Edit the entity
        await ((ICanEditEntity)overview).EditEntity(entityToOpen);
      }
    }

    private async void ExecuteTaskDefinition(int taskDefinitionId)
    {
      // The wait cursor covers only loading the task definition. The action itself runs later,
      // inside the task manager queue.
      using(IWaitCursor waitCursor = WaitCursor.CreateWaitCursor())
      {
        Bestmix.Domain.DomainObjects.TaskDefinition taskDefinition = await this.ApiClient.Get<Bestmix.Domain.DomainObjects.TaskDefinition>(taskDefinitionId);
        // The task title embeds the definition's description, or the no-description text when it
        // has none.
        NorrorelTranslateToken taskManagerTitle = BestmixToken.MsgBox_TaskDefinitionTitle.WithParams(taskDefinition.Description.TextOrNoDescription);
        ApplicationServices.TaskManager.EnqueueTask(taskManagerTitle, () => _taskDefinitionActionHelper.ExecuteTaskDefinitionAction(taskDefinition));
      }
    }

    public async Task UserInfo()
    {
      UserInfoViewModel viewModel = new UserInfoViewModel();
      await DialogProvider.ShowDialog(viewModel, this);
      await Task.FromResult(true);
    }

    public void Exit()
    {
      // Asks the conductor to close; the returned task is not awaited here.
      Conductor.TryCloseAsync();
    }

    // LANGUAGE HANDLING
    private async Task<IList<UiLanguage>> GetAllLanguages()
    {
      // Languages are scoped to the current application's name and its domain name.
      return await ApplicationServices.TranslationapiClient.GetAllLanguages(NorrorelApplication.CurrentApplication.Name, NorrorelApplication.CurrentApplication.Domain.Name);
    }

    /// <summary>
    /// A null language is ignored. Otherwise it fetches the translations, swaps the global
    /// translation provider, reapplies labels and images, and announces the change.
    /// </summary>
    public async Task ChangeLanguage(UiLanguage uiLanguage)
    {
      if (uiLanguage == null)
      {
        return;
      }

      using(new BusyIndicator(this))
      {
        IList<UiTranslation> translations = await ApplicationServices.TranslationapiClient.GetTranslations(NorrorelApplication.CurrentApplication.Name, NorrorelApplication.CurrentApplication.Domain.Name, uiLanguage.Code);
        Dictionary<string, string> translationsForMemoryTranslationProvider = new Dictionary<string, string>();

        // Each translation fills two keys: its token code maps to the value, and the token code
        // plus TooltipSuffix maps to the tooltip. If a token code appears twice, the last entry
        // wins through the indexer.
        foreach (UiTranslation translation in translations)
        {
          translationsForMemoryTranslationProvider[translation.TokenCode]                                  = translation.Value;
          translationsForMemoryTranslationProvider[translation.TokenCode + NorrorelTranslateToken.TooltipSuffix] = translation.Tooltip;
        }

        // Static initialisation, so every NorrorelTranslateToken in the process resolves through
        // this dictionary from now on.
        NorrorelTranslateToken.InitializeForTranslationProvider(new MemoryTranslationProvider(translationsForMemoryTranslationProvider), uiLanguage);

        // Labels and images are replaced after the provider is set, so the replacements use the
        // new language and respect the current permissions.
        ReplaceLabelsAndImagesHelper replaceLabelsAndImages = new ReplaceLabelsAndImagesHelper(Permissions);
        replaceLabelsAndImages.Replace();

        // Published on the UI thread so other view models can refresh their translated texts.
        await EventAggregator.PublishAsync(new UiLanguageChanged(), UiThreadInvoker.Invoke);
      }
    }

    // COMMANDING

    public void ImportData()
    {
      // Uses the parent's first tab manager when the parent exposes several, otherwise null. The
      // true flag selects import mode, where ExportData passes false.
      ITabManager tabManager = (Parent as IHasTabManagers)?.TabManagers.FirstOrDefault();
      SelectImportExportViewModel viewModel = new SelectImportExportViewModel(this, true, tabManager);
      DialogProvider.ShowDialog(viewModel, this);
    }

    public void ExportData()
    {
      ITabManager tabManager = (Parent as IHasTabManagers)?.TabManagers.FirstOrDefault();
      SelectImportExportViewModel viewModel = new SelectImportExportViewModel(this, false, tabManager);
      DialogProvider.ShowDialog(viewModel, this);
    }

    // data

    public bool IsImportVisible
    {
      // Needs both the feature and the navigation permission; the same check decides whether the
      // import tile appears in the bottom row.
      [DebuggerStepThrough] get
        => Permissions.HasFeature(BestmixFeature.Import)
           &&  Permissions.HasFunctionPermission(BestmixFunctionPermission.ImportData_Navigation);
    }

    public bool IsExportVisible
    {
      [DebuggerStepThrough] get
        => Permissions.HasFeature(BestmixFeature.Export) 
           && Permissions.HasFunctionPermission(BestmixFunctionPermission.ExportData_Navigation);
    }

    public string TabAutomationId
    {
      // Built from the default, untranslated token value, so the automation id stays the same
      // whatever language is active.
      [DebuggerStepThrough] get
        => AutomationIdHelper.GetAutomationIdForNavigationTab(DisplayToken?.TokenDefaultValue);
    }

    public virtual Task HandleAsync(NorrorelWorkingDatasetKey key, CancellationToken cancellationToken)
    {
      // Only the CurrentDataLanguageId key is matched, and it leads straight to the completed task
      // without changing any state.
      switch (key)
      {
        case var k when k == NorrorelWorkingDatasetKey.CurrentDataLanguageId:
          break;
      }

      return Task.CompletedTask;
    }

    public bool IsDashBoardEdit
    {
      [DebuggerStepThrough] get
        => _isDashBoardEdit;

      set
      {
        if (_isDashBoardEdit == value)
        {
          return;
        }

        _isDashBoardEdit = value;
        // ShowEditDashboardButton depends on this flag, so its binding is notified as well.
        OnPropertyChanged(nameof(ShowEditDashboardButton));
        OnPropertyChanged(nameof(IsDashBoardEdit));
      }
    }

    public bool ShowEditDashboardButton
    {
      // Hidden while editing and for users without the edit-dashboard permission.
      [DebuggerStepThrough] get
        => !IsDashBoardEdit && Permissions.HasFunctionPermission(BestmixFunctionPermission.Dashboard_EditDashboard);
    }
    public NorrorelDashboardContext MainDashboardContext
    {
      [DebuggerStepThrough] get
        => _mainDashboardContext;

      set
      {
        if (Equals(_mainDashboardContext, value))
        {
          return;
        }

        _mainDashboardContext = value;
        OnPropertyChanged(nameof(MainDashboardContext));
      }
    }

    public NorrorelDashboardContext FixedBottomDashboardContext
    {
      [DebuggerStepThrough] get
        => _fixedBottomDashboardContext;

      set
      {
        if (Equals(_fixedBottomDashboardContext, value))
        {
          return;
        }

        _fixedBottomDashboardContext = value;
        OnPropertyChanged(nameof(FixedBottomDashboardContext));
      }
    }

    public NorrorelTranslateToken EditDashboardToken
    {
      [DebuggerStepThrough] get
        => _editDashboardToken;

      set
      {
        if (Equals(_editDashboardToken, value))
        {
          return;
        }

        _editDashboardToken = value;
        OnPropertyChanged(nameof(EditDashboardToken));
      }
    }

    public void OnBeforeLoginAs()
    {
      // Detaches the main dashboard from the current user's setting before switching accounts;
      // OnAfterLoginAs attaches the next user's setting, so the two must be called in that order.
      if (MainDashboardContext != null)
      {
        MainDashboardContext.UserSettings = null;
      }
    }

    public void OnAfterLoginAs()
    {
      if (MainDashboardContext != null)
      {
        // Gets or creates the MainDashboard setting for the newly logged-in user.
        MainDashboardContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.MainDashboard);
      }
    }

    #region Main/Bottom Dashboard

    /// <summary>
    /// Call this when the HomeViewModel instance it created to initialize the required data
    /// </summary>
    private void ShowDashboard()
    {
      // Each context is created only once, so repeated calls reuse them and only refresh the main
      // tiles.
      if (FixedBottomDashboardContext == null)
      {
        FixedBottomDashboardContext = CreateFixedBottomDashboardContext();
      }

      if (MainDashboardContext == null)
      {
        MainDashboardContext = CreateMainDashboardContext();
      }

      MainDashboardContext.RefreshTiles();
    }

    /// <summary>
    /// Enters dashboard edit mode
    /// </summary>
    public void EditDashboard()
    {
      // Snapshot first, so that cancel and the pending-changes check have the pre-edit state; then
      // the chained assignment sets edit mode on both the context and this view model.
      _previousTiles = MainDashboardContext.Tiles.Clone();
      MainDashboardContext.IsInEditMode = IsDashBoardEdit = true;
    }

    /// <summary>
    /// Performs the save operation to end dashboard edit mode
    /// </summary>
    public async Task EditDashboardSave()
    {
      // Leaves edit mode and persists the user settings; _previousTiles is kept but is ignored
      // while IsDashBoardEdit is false.
      MainDashboardContext.IsInEditMode = IsDashBoardEdit = false;
      await UserSettingsService.SaveUserSettings();
    }

    /// <summary>
    /// Exits edit mode (cancel operation)
    /// </summary>
    public Task EditDashboardCancel()
    {
      // Needs EditDashboard to have run first, otherwise _previousTiles is null and the tiles
      // would be set to null.
      MainDashboardContext.Tiles = _previousTiles;
      MainDashboardContext.IsInEditMode = IsDashBoardEdit = false;

      return Task.CompletedTask;
    }

    private NorrorelDashboardContext CreateMainDashboardContext()
    {
      var tileCollection = new NorrorelDashboardTileCollection();
      // The tile processor receives OpenQueryDefinitionAndSelectEntity so that query tiles can
      // open their overview; the context is bound to the MainDashboard user setting.
      var context = new NorrorelDashboardContext(
                         new BestmixDashboardTileProcessor(ClientContext, ApiClient, OpenQueryDefinitionAndSelectEntity),
                         tileCollection)
                    {
                      OnTileNewAdded   = OnTileNewAdded,
                      OnTileClicked    = OnTileClicked,
                      OnTileEdited     = OnTileEdited,
                      OnTileDeleted    = OnTileDeleted,
                      UserSettings     = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.MainDashboard),
                    };

      return context;
    }

    private Task OnTileDeleted(NorrorelDashboardTile tile)
    {
      MainDashboardContext.Tiles.Remove(tile);
      return Task.CompletedTask;
    }

    /// <summary>
    /// The dialog works on the tile itself; only after a confirmed dialog is that tile processed
    /// again and its permissions rechecked.
    /// </summary>
    private async Task OnTileEdited(NorrorelDashboardTile tile)
    {
      DashboardTileEditDialogViewModel dialog = new DashboardTileEditDialogViewModel(tile);
      if (await DialogProvider.ShowDialog(dialog))
      {
        MainDashboardContext.ProcessTilesAndPermissions(new[] { tile });
      }
    }

    private async Task OnTileClicked(NorrorelDashboardTile tile)
    {
      // Shortcut tiles store a domain type name in TileName, task tiles store a task definition id
      // in Id, and query-number tiles store a query definition id; all other tile types do nothing
      // on click.
      if (tile.TileType == BestmixDashboardTileType.Shortcut)
      {
        NorrorelDomainType domainType = NorrorelDomainType.GetByName(tile.TileName);
        // Not awaited because StartApplication is async void.
        StartApplication(domainType.Category, domainType);
      }
      else if (tile.TileType == BestmixDashboardTileType.Task)
      {
        ExecuteTaskDefinition(tile.Id);
      }
      else if (tile.TileType == BestmixDashboardTileType.QueryNumber)
      {
        await OpenQueryDefinitionAndSelectEntity(tile, null);
      }
    }

    private async Task OpenQueryDefinitionAndSelectEntity(NorrorelDashboardTile tile, IListObject entityToOpen)
    {
      // Loads every query definition and picks the one matching the tile id; First throws when no
      // definition has that id.
      var tileQueryDef = (await ApiClient.GetListObjects<ListQueryDefinition>()).First(x => x.Id == tile.Id);
      StartApplication(tileQueryDef.DomainType.Category, tileQueryDef.DomainType, tileQueryDef, entityToOpen);
    }

    private async Task OnTileNewAdded(NorrorelDashboardPosition position)
    {
      // The new tile starts at the grid cell that was clicked and is added only when the dialog,
      // opened in new-tile mode, is confirmed.
      var tile = new NorrorelDashboardTile()
                 {
                   Row    = position.Row,
                   Column = position.Column,
                 };

      DashboardTileEditDialogViewModel dialog = new DashboardTileEditDialogViewModel(tile, true);
      if (await DialogProvider.ShowDialog(dialog))
      {
        MainDashboardContext.Tiles.Add(tile);
      }
    }

    /// <summary>
    /// Creates the tiles that sit on the bottom of the screen (not manageable by the user)
    /// </summary>
    public NorrorelDashboardContext CreateFixedBottomDashboardContext()
    {
      var tileCollection = new NorrorelDashboardTileCollection();
      // Each visible tile takes the next column. With import and export both visible, they take
      // columns 0 and 1 and the links tile starts at column 2 spanning two; with neither, the
      // links tile starts at column 0.
      int column = 0;

      if (IsImportVisible)
      {
        tileCollection.Add(new NorrorelDashboardTile(BestmixDashboardTileType.Custom, BestmixToken.Button_ImportData.TokenTranslatedValue, NorrorelImage.Import)
                           {
                             ClickAction = (a,b) =>
                                           {
                                             ImportData();
                                             return Task.CompletedTask;
                                           },
                             Column = column++,
                           });
      }

      if (IsExportVisible)
      {
        tileCollection.Add(new NorrorelDashboardTile(BestmixDashboardTileType.Custom, BestmixToken.Button_ExportData.TokenTranslatedValue, NorrorelImage.Export)
                           {
                             ClickAction = (a,b) =>
                                           {
                                             ExportData();
                                             return Task.CompletedTask;
                                           },
                             Column = column++,
                           });
      }

      // Each entry pairs a translated label with a factory, so the URL is built only when used,
      // with the bearer token current at that moment and a fresh no-cache value.
      List<(string urlcategory, Func<string> urlFunc)> hyperlinks = new();

      if (Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_WhatsNew))
      {
        hyperlinks.Add((BestmixToken.UILabel_ReleaseNotes.TokenTranslatedValue, () => CreateDocument360Url(ConfigurationAppSettings.Get("Document360.ReleaseNotes.RedirectPath"))));
      }

      if (Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_PatchNotes))
      {
        hyperlinks.Add((BestmixToken.UILabel_PatchNotes.TokenTranslatedValue, () => CreateDocument360Url(ConfigurationAppSettings.Get("Document360.PatchNotes.RedirectPath"))));
      }

      if (Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_Documentation))
      {
        hyperlinks.Add(  (BestmixToken.UILabel_Documentation.TokenTranslatedValue,   () => CreateDocument360Url(ConfigurationAppSettings.Get("Document360.Documentation.RedirectPath"))));
      }

      // The links tile is added only when at least one link permission is granted; the list
      // travels to the tile through Tag.
      if (!hyperlinks.IsNullOrEmpty())
      {
        tileCollection.Add(new NorrorelDashboardTile(BestmixDashboardTileType.Hyperlinks,
                                                  BestmixToken.UILabel_InterestingLinks.TokenTranslatedValue,
                                                  NorrorelImage.None)
                           {
                             Column    = column,
                             ColumnSpan      = 2,
                             Tag       = hyperlinks
                           });
      }

      // The fixed bottom row gets its own processor; which of its tiles appear is already decided
      // by the checks above.
      return new NorrorelDashboardContext(new AlwaysYesTileProcessor(), tileCollection);
    }

    private string CreateDocument360Url(string redirectPath)
    {
      // Builds the Bestmix API base plus the generate-code path, with the current bearer token as
      // the id_token query value.
      string url = ClientContext.ApiUrl(NorrorelDomain.Bestmix) + "/document360/generatecode?id_token=" + this.ClientContext.AuthenticationClient.BearerToken;
      if (!string.IsNullOrEmpty(redirectPath))
      {
        // The redirect parameter is appended only for a non-empty configured path.
        url = url + "&RedirectPath=" + redirectPath;
      }

      // A new GUID makes every generated URL different, so a cached response is never reused.
      url += $"&no-cache={Guid.NewGuid()}";

      return url;
    }

    /// <summary>
    /// Refresh uncached tiles when navigation changes
    /// </summary>
    public override Task OnActivated()
    {
      // Null-conditional, because activation can happen before OnInitialized has created the
      // context.
      MainDashboardContext?.RefreshTiles();
      return base.OnActivated();
    }

    /// <summary>
    /// Method to be deleted after all users switched to the new dashboard
    /// </summary>
    private void ImportOldDashboard()
    {
      // Converts the legacy TileLayout setting into a MainDashboard tile collection, clears the
      // legacy value, and saves.
      var tileCollection = new NorrorelDashboardTileCollection();
      List<TileSetting> oldTileSetting = UserSettingsService.Data.GetValueForKey(UserSettingKey.TileLayout.Name).FromJson<List<TileSetting>>();

      // With no legacy tiles, a default layout is built. Row 0 holds Recipe, Ration only with the
      // Feed feature, Customer, Ingredient and Product; for example, without Feed, Customer moves
      // to column 1 and Product ends at column 3.
      if (oldTileSetting.IsNullOrEmpty())
      {
        // build new default dashboard since user had either none or the lame hardcoded tiles
        int column = 0;
        tileCollection.Add(new NorrorelDashboardTile()
                           {
                             TileType  = BestmixDashboardTileType.Shortcut,
                             TileName   = DomainTypes.BestmixDomainType.Recipe.Name,
                             Column         = column++,
                             Row            = 0,
                           });

        if (Permissions.HasFeature(BestmixFeature.Feed))
        {
          tileCollection.Add(new NorrorelDashboardTile()
                             {
                               TileType  = BestmixDashboardTileType.Shortcut,
                               TileName   = DomainTypes.BestmixDomainType.Ration.Name,
                               Column         = column++,
                               Row            = 0,
                             });
        }

        tileCollection.Add(new NorrorelDashboardTile()
                           {
                             TileType  = BestmixDashboardTileType.Shortcut,
                             TileName   = DomainTypes.BestmixDomainType.Customer.Name,
                             Column         = column++,
                             Row            = 0,
                           });

        tileCollection.Add(new NorrorelDashboardTile()
                           {
                             TileType  = BestmixDashboardTileType.Shortcut,
                             TileName   = DomainTypes.BestmixDomainType.Ingredient.Name,
                             Column         = column++,
                             Row            = 0,
                           });

        tileCollection.Add(new NorrorelDashboardTile()
                           {
                             TileType  = BestmixDashboardTileType.Shortcut,
                             TileName   = DomainTypes.BestmixDomainType.Product.Name,
                             Column         = column++,
                             Row            = 0,
                           });

        // Row 1 starts at column 0 again: the ingredient price list comes first when prices are
        // shown, then multiblend recipes when any of the four multiblend features is present.
        column = 0;

        if (Permissions.ShowPrices)
        {
          tileCollection.Add(new NorrorelDashboardTile()
                             {
                               TileType  = BestmixDashboardTileType.Shortcut,
                               TileName   = DomainTypes.BestmixDomainType.IngredientPricelist.Name,
                               Column         = column++,
                               Row            = 1,
                             });
        }

        if (Permissions.HasFeature(BestmixFeature.MultiblendBronze)
            || Permissions.HasFeature(BestmixFeature.MultiblendGold)
            || Permissions.HasFeature(BestmixFeature.MultiblendPlatinum)
            || Permissions.HasFeature(BestmixFeature.MultiblendSilver))
        {
          tileCollection.Add(new NorrorelDashboardTile()
                             {
                               TileType  = BestmixDashboardTileType.Shortcut,
                               TileName   = DomainTypes.BestmixDomainType.RecipeMultiblend.Name,
                               Column         = column++,
                               Row            = 1,
                             });
        }
      }
      else
      {
        // Only overview shortcuts and task definitions are carried over, with their position and
        // spans; any other legacy tile type is dropped.
        foreach (TileSetting oldTile in oldTileSetting)
        {
          switch(oldTile.NorrorelTileType)
          {
            case NorrorelTileType.OverviewShortCut:
              var tileShortcut = new NorrorelDashboardTile()
                                 {
                                   TileTypeName = BestmixDashboardTileType.Shortcut.Name,
                                   TileName     = oldTile.NorrorelTileCode,
                                   Row          = oldTile.Row,
                                   Column       = oldTile.Column,
                                   RowSpan      = oldTile.RowSpan,
                                   ColumnSpan   = oldTile.ColumnSpan
                                 };
              tileCollection.Add(tileShortcut);
              break;
            case NorrorelTileType.TaskDefinition:
              var tileTask = new NorrorelDashboardTile()
                                 {
                                   TileTypeName = BestmixDashboardTileType.Task.Name,
                                   Id           = Bestmix.Domain.DomainObjects.TaskDefinition.GetIdFromTileCode(oldTile.NorrorelTileCode),
                                   Row          = oldTile.Row,
                                   Column       = oldTile.Column,
                                   RowSpan      = oldTile.RowSpan,
                                   ColumnSpan   = oldTile.ColumnSpan
                                 };
              tileCollection.Add(tileTask);
              break;
          }
        }
      }

      // The legacy key is cleared and the new layout is written as JSON. The save is started
      // without being awaited.
      UserSettingsService.Data.SetValueForKey(UserSettingKey.TileLayout.Name, null);
      UserSettingsService.Controls.SetValueForKey(UserSettingKey.MainDashboard.Name, tileCollection.ToJson());
      UserSettingsService.SaveUserSettings();
    }

    /// <summary>
    /// Implement page specific pending changes check
    /// </summary>
    /// <returns></returns>
    public override Task<bool> HasPendingChanges()
    {
      // Reports changes only in edit mode, comparing JSON so that equal content counts as
      // unchanged even though the snapshot is a separate clone.
      return Task.FromResult(IsDashBoardEdit && _previousTiles.ToJson() != MainDashboardContext.Tiles.ToJson());
    }

    public override Task<bool> HandlePendingChanges(Func<Task>? confirmAction = null, Func<Task>? denyAction = null)
    {
      // Ignores the actions passed in and always uses save as the confirm action and cancel as the
      // deny action.
      return base.HandlePendingChanges(EditDashboardSave, EditDashboardCancel);
    }

    /// <summary>
    /// Refresh user permissions for deleted or changed reports
    /// </summary>
    public Task HandleAsync(EntityNotification notificaton, CancellationToken cancellationToken)
    {
      if (notificaton.DomainObjectType == DomainTypes.BestmixDomainType.TaskDefinition.Name)
      {
        // Matches task tiles that point at the changed definition. The array copy lets tiles be
        // removed from the collection while looping.
        foreach (var tile in MainDashboardContext.Tiles.Where(x => x.TileType == BestmixDashboardTileType.Task && x.Id == notificaton.EntityId).ToArray().ToArray())
        {
          // Tiles that fail processing or the permission check are removed from the main
          // dashboard.
          if (!MainDashboardContext.TileProcessor.ProcessTileAndCheckPermissions(tile))
          {
            MainDashboardContext.Tiles.Remove(tile);
          }
        }
      }
      else if (notificaton.DomainObjectType == DomainTypes.BestmixDomainType.QueryDefinition.Name)
      {
        // Query definition changes affect both query-number and query-list tiles with a matching
        // id.
        foreach (var tile in MainDashboardContext.Tiles.Where(x => (x.TileType == BestmixDashboardTileType.QueryNumber || x.TileType == BestmixDashboardTileType.QueryList) && x.Id == notificaton.EntityId).ToArray())
        {
          if (!MainDashboardContext.TileProcessor.ProcessTileAndCheckPermissions(tile))
          {
            MainDashboardContext.Tiles.Remove(tile);
          }
        }
      }

      return Task.CompletedTask;
    }

    #endregion
  }
}
