/*
 * Runs a wizard page where the user either picks one saved query definition from a grid with
 * folder navigation or falls back to a default definition. OnInitialized loads both, fills the
 * grid rows and reopens the last chosen entry from user settings. Ticking a row or flipping the
 * toggle stores the choice and opens or closes the definition through ApiClient. Every open and
 * close is chained through _openOrCloseTask, and UpdateState, EvaluatePage, Cleanup and
 * SyncWizardPages await it first so they read a settled _openedQueryDefinition. UpdateState then
 * publishes the active definition into the shared state that other pages read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Business.Validators.QueryDefinitions;

namespace Bestmix.Frontend.ViewModels.Wizard.Query;

public class SelectQueryDefinitionViewModel : WizardPageViewModelBase
{
    /// <summary>
    /// Definition opened through ApiClient for the ticked row; null when no row is ticked or the
    /// toggle is off. Only OpenSelected assigns it, and it is always closed before being replaced
    /// or cleared.
    /// </summary>
    private QueryDefinition? _openedQueryDefinition;
    private readonly ISelectConfigurationUserSettingKeys? _userSettingKeys;
    /// <summary>
    /// Set when a definition is opened. EvaluatePage runs the rights check only while this is true
    /// and clears it after a pass, so each newly opened definition is checked until it passes once.
    /// </summary>
    private bool _hasToValidateOpenedQueryDefinition;
    public ViewModelBase _viewModelBase;

    private bool _useQueryDefinition;

    public bool UseQueryDefinition
    {
        get => _useQueryDefinition;
        set
        {
            if (_useQueryDefinition == value) return;
            _useQueryDefinition = value;
            OnPropertyChanged(nameof(UseQueryDefinition));
        }
    }

    /// <summary>
    /// Tail of the chain of open and close operations. Each new operation awaits the previous tail
    /// before touching _openedQueryDefinition, so quick successive ticks close and open in order
    /// instead of overlapping. It starts completed so the first await returns at once.
    /// </summary>
    private Task _openOrCloseTask = Task.CompletedTask;

    /// <summary>
    /// Derived pages may override this; this page returns false.
    /// </summary>
    public virtual bool ShowResultOptions => false;
    private readonly QueryDefinitionValidator _validator;

    public SelectQueryDefinitionViewModel(ISharedQueryDefinition sharedState, ViewModelBase viewModelBase, BestmixQueryDefinitionType bestmixQueryDefinitionType, ISelectConfigurationUserSettingKeys userSettingKeys)
    {
        SharedState = sharedState;
        _displayToken = NorrorelDomainType.GetByType<ListQueryDefinition>().TranslateToken;
        Header = BestmixToken.Select_QueryDefinition;
        UseExistingQueryDefinitionToken = BestmixToken.UILabel_UseExistingQueryDefinition;
        _userSettingKeys = userSettingKeys;
        _viewModelBase = viewModelBase;
        TabManager = viewModelBase.TabManager;
        BestmixQueryDefinitionType = bestmixQueryDefinitionType;

        QueryDefinitionSelectionValues = new NorrorelObservableCollection<SelectionValue<ListQueryDefinition>>();

        // The validator receives this page and is used in EvaluatePage to check rights on the
        // opened definition's filter.
        _validator = new QueryDefinitionValidator(this, ApiClient.ListObjectCache, Permissions);

        // Restores the toggle from its stored JSON value; when the setting is missing or empty the
        // toggle keeps its false default.
        if (UserSettingsService.Data.GetValueForKey(_userSettingKeys?.UseConfigurationKey).IsNotNullOrEmpty())
        {
            UseQueryDefinition = UserSettingsService.Data.GetValueForKey(_userSettingKeys?.UseConfigurationKey)!.FromJson<bool>();
        }
    }

    private bool _hasQueryDefinition;

    public bool HasQueryDefinition
    {
        get => _hasQueryDefinition;
        private set
        {
            if (_hasQueryDefinition == value) return;
            _hasQueryDefinition = value;
            OnPropertyChanged(nameof(HasQueryDefinition));
        }
    }

    public override NorrorelTranslateToken DisplayToken => _displayToken;
    private readonly NorrorelTranslateToken _displayToken;

    private NorrorelTranslateToken _useExistingQueryDefinitionToken;

    public NorrorelTranslateToken UseExistingQueryDefinitionToken
    {
        get => _useExistingQueryDefinitionToken;
        set
        {
            if (Equals(_useExistingQueryDefinitionToken, value)) return;
            _useExistingQueryDefinitionToken = value;
            OnPropertyChanged(nameof(UseExistingQueryDefinitionToken));
        }
    }

    public NorrorelObservableCollection<SelectionValue<ListQueryDefinition>> QueryDefinitionSelectionValues { get; }

    private FolderNavigationViewModel<ListQueryDefinition>? _queryDefinitionFolderNavigation;

    public FolderNavigationViewModel<ListQueryDefinition>? QueryDefinitionFolderNavigation
    {
        get => _queryDefinitionFolderNavigation;
        private set
        {
            if (Equals(_queryDefinitionFolderNavigation, value)) return;
            _queryDefinitionFolderNavigation = value;
            OnPropertyChanged(nameof(QueryDefinitionFolderNavigation));
        }
    }

    private NorrorelGridContext<SelectionValue<ListQueryDefinition>>? _queryDefinitionSelectionGridContext;

    public NorrorelGridContext<SelectionValue<ListQueryDefinition>>? QueryDefinitionSelectionGridContext
    {
        get => _queryDefinitionSelectionGridContext;
        private set
        {
            if (Equals(_queryDefinitionSelectionGridContext, value)) return;
            _queryDefinitionSelectionGridContext = value;
            OnPropertyChanged(nameof(QueryDefinitionSelectionGridContext));
        }
    }

    private BestmixQueryDefinitionType _bestmixQueryDefinitionType;

    public BestmixQueryDefinitionType BestmixQueryDefinitionType
    {
        get => _bestmixQueryDefinitionType;
        set
        {
            if (Equals(_bestmixQueryDefinitionType, value)) return;
            _bestmixQueryDefinitionType = value;
            OnPropertyChanged(nameof(BestmixQueryDefinitionType));
        }
    }

    public virtual ISharedQueryDefinition SharedState { get; }

    private QueryDefinition? _defaultQueryDefinition;
    public QueryDefinition? DefaultQueryDefinition
    {
        get => _defaultQueryDefinition;
        set
        {
            if (Equals(_defaultQueryDefinition, value)) return;
            _defaultQueryDefinition = value;
            OnPropertyChanged(nameof(DefaultQueryDefinition));
        }
    }

    /// <summary>
    /// Turning the toggle off deselects every row, queues closing the opened definition and
    /// persists false, so UpdateState falls back to DefaultQueryDefinition.
    /// </summary>
    public async Task OnUseQueryDefinitionToggleUnchecked()
    {
        UseQueryDefinition = false;
        SharedState.QueryDefinitionInitialized = false;

        // The stored chosen id is overwritten with 0 only when a row was ticked;
        // SelectLastChosenConfiguration later looks that id up among the loaded rows and deselects
        // all rows if none matches.
        if (QueryDefinitionSelectionValues.Any(x => x.IsSelected))
        {
            UserSettingsService.Data.SetValueForKey(_userSettingKeys?.ChosenConfigurationKey, 0.ToJson());
        }
        QueryDefinitionSelectionValues.ForEach(x => x.IsSelected = false);

        // Queued rather than awaited here; SyncWizardPages awaits the chain before the wizard
        // syncs.
        _openOrCloseTask = CloseOnUseQueryDefinitionDisabled();
        // Nothing is open anymore, so no rights check stays pending.
        _hasToValidateOpenedQueryDefinition = false;
        UserSettingsService.Data.SetValueForKey(_userSettingKeys?.UseConfigurationKey, UseQueryDefinition.ToJson());
        await SyncWizardPages();
    }

    /// <summary>
    /// Checking the toggle opens nothing by itself; if no definition is open, EvaluatePage reports
    /// that one must be selected until a row is ticked.
    /// </summary>
    public async Task OnUseQueryDefinitionToggleChecked()
    {
        UseQueryDefinition = true;
        UserSettingsService.Data.SetValueForKey(_userSettingKeys?.UseConfigurationKey, UseQueryDefinition.ToJson());
        await SyncWizardPages();
    }

    /// <summary>
    /// Waits for any earlier open or close first, so it cannot run before an in-flight OpenSelected
    /// has assigned the definition it should close.
    /// </summary>
    private async Task CloseOnUseQueryDefinitionDisabled()
    {
        await _openOrCloseTask;
        if (_openedQueryDefinition is not null)
        {
            await ApiClient.Close(_openedQueryDefinition);
            _openedQueryDefinition = null;
        }
    }

    /// <summary>
    /// Replaces all rows, so earlier ticks are lost; SelectLastChosenConfiguration re-ticks the
    /// stored choice afterwards.
    /// </summary>
    private void PopulateQueryDefinitionSelectionValues(List<ListQueryDefinition> queryDefinitions)
    {
        QueryDefinitionSelectionValues.Clear();
        foreach (var queryDefinition in queryDefinitions)
            QueryDefinitionSelectionValues.Add(new SelectionValue<ListQueryDefinition>(queryDefinition));
    }

    /// <summary>
    /// Builds the grid columns: a tick box whose edits go to OnRowIsSelectedEdited, code,
    /// description, a hidden extended description and the public flag. DynamicItems reads
    /// QueryDefinitionSelectionValues on demand, so later changes to the collection appear without
    /// rebuilding the context.
    /// </summary>
    private NorrorelGridContext<SelectionValue<ListQueryDefinition>> CreateQueryDefinitionSelectionContext()
    {
        var listQueryDefinition = new NorrorelGridContext<SelectionValue<ListQueryDefinition>>();
        listQueryDefinition.AddFieldCheckBox(NorrorelTranslateToken.Select, x => x.IsSelected, true, OnRowIsSelectedEdited)
            .WithAllowReplace(false);
        listQueryDefinition.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Value.Code);
        listQueryDefinition.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Value.DescriptionText);
        listQueryDefinition.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Value.ExtendedDescriptionText).WithIsVisible(false);
        listQueryDefinition.AddFieldCheckBox(NorrorelTranslateToken.Field_Public, x => x.Value.IsPublic);
        listQueryDefinition.DynamicItems = () => QueryDefinitionSelectionValues;
        listQueryDefinition.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.SelectQueryDefinition_GridLayout);
        return listQueryDefinition;
    }

    private FolderNavigationViewModel<ListQueryDefinition> CreateQueryDefinitionFolderNavigation(List<ListQueryDefinition> queryDefinitions)
    {
        return new FolderNavigationViewModel<ListQueryDefinition>(
            queryDefinitions,
            QueryDefinitionFolderChanged
        );
    }

    /// <summary>
    /// Called by folder navigation when the folder changes. A real folder filters rows to its Id; a
    /// null folder or one whose HierarchicalId is -1 filters to all ids in allFolderIds, e.g.
    /// allFolderIds {3, 7} shows rows whose FolderId is 3 or 7.
    /// </summary>
    private void QueryDefinitionFolderChanged(NorrorelTranslateToken norrorelTranslateToken, IFolder? folder, IEnumerable<int> allFolderIds)
    {
        var filter = folder is not null && folder.HierarchicalId != -1 ?
            new NorrorelFilter<SelectionValue<ListQueryDefinition>>(x => x.Value.FolderId, folder.Id) :
            new NorrorelFilter<SelectionValue<ListQueryDefinition>>(x => x.Value.FolderId, allFolderIds);

        // The grid context is created together with the folder navigation in OnInitialized, so it
        // is set whenever this callback can fire.
        QueryDefinitionSelectionGridContext!.FixedFilter = filter;
    }

    private async Task OnRowIsSelectedEdited(RowCellValue arg)
    {
        var row = arg.CurrentRow;

        // Un-ticks every other row so at most one stays selected, then stores this row's id
        // whether it was ticked or cleared. OpenSelected closes the current definition and reopens
        // only when the row ends up ticked.
        if (row is SelectionValue<ListQueryDefinition> selectedValue)
        {
            //only 1 select value can be selected.
            QueryDefinitionSelectionValues.Where(x => x.IsSelected && x.Value.Id != selectedValue.Value.Id).ForEach(x => x.IsSelected = false);

            UserSettingsService.Data.SetValueForKey(_userSettingKeys?.ChosenConfigurationKey, selectedValue.Value.Id.ToJson());
            // OpenSelected starts before the assignment, so it awaits the previous tail of the
            // chain and then becomes the new tail.
            _openOrCloseTask = OpenSelected(selectedValue.IsSelected, selectedValue.Value.Id);
            await SyncWizardPages();
        }
    }

    /// <summary>
    /// Closes whatever is open, then opens id only when isSelected is true; opening marks the
    /// shared state initialized and schedules a rights check. With isSelected false the result is
    /// that nothing is open.
    /// </summary>
    private async Task OpenSelected(bool isSelected, int id)
    {
        await _openOrCloseTask;

        if (_openedQueryDefinition is not null)
        {
            await ApiClient.Close(_openedQueryDefinition);
            _openedQueryDefinition = null;
        }

        if (isSelected)
        {
            _openedQueryDefinition = await ApiClient.Open<QueryDefinition>(id);
            SharedState.QueryDefinitionInitialized = true;
            _hasToValidateOpenedQueryDefinition = true;
        }
    }

    /// <summary>
    /// Re-ticks and opens the row whose id was last stored. With no stored value the rows are left
    /// as populated; a stored id not among the loaded rows unticks all rows and opens nothing.
    /// </summary>
    private async Task SelectLastChosenConfiguration(ISelectConfigurationUserSettingKeys? userSettingKeys)
    {
        var lastChosenConfigurationJson = UserSettingsService.Data.GetValueForKey(userSettingKeys?.ChosenConfigurationKey);

        if (lastChosenConfigurationJson is not null)
        {
            var lastChosenConfigurationId = lastChosenConfigurationJson.FromJson<int>();
            var chosenConfiguration = QueryDefinitionSelectionValues.FirstOrDefault(x => x.Value.Id == lastChosenConfigurationId);

            if (chosenConfiguration is null)
            {
                QueryDefinitionSelectionValues.ForEach(x => x.IsSelected = false);
                return;
            }

            chosenConfiguration.IsSelected = true;
            // Awaited directly rather than stored in _openOrCloseTask; OpenSelected still awaits
            // the current tail first.
            await OpenSelected(true, chosenConfiguration.Value.Id);
        }
    }

    /// <summary>
    /// Loads the default definition only if none was preset, then the definitions for this type.
    /// The grid, folder navigation and last choice are set up only when that list has entries;
    /// otherwise the toggle is forced off without persisting that value.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        if (DefaultQueryDefinition is null)
        {
            DefaultQueryDefinition = await QueryDefinitionHelper.GetDefaultQueryDefinition(_viewModelBase, BestmixQueryDefinitionType);
        }

        var queryDefinitions = await QueryDefinitionHelper.GetQueryDefinitions(_viewModelBase, BestmixQueryDefinitionType);
        if (!queryDefinitions.IsNullOrEmpty())
        {
            PopulateQueryDefinitionSelectionValues(queryDefinitions);
            QueryDefinitionSelectionGridContext = CreateQueryDefinitionSelectionContext();
            QueryDefinitionFolderNavigation = CreateQueryDefinitionFolderNavigation(queryDefinitions);
            HasQueryDefinition = true;
            await SelectLastChosenConfiguration(_userSettingKeys);
        }
        else
        {
            UseQueryDefinition = false;
            HasQueryDefinition = false;
        }
    }

    /// <summary>
    /// Publishes the active definition: the opened one when the toggle is on, otherwise the
    /// default. Reference comparison flags pending changes only when a different instance is
    /// assigned, so repeated calls with the same opened definition flag nothing. With the toggle on
    /// and nothing open, null is published.
    /// </summary>
    public override async Task UpdateState()
    {
        await _openOrCloseTask;
        var newQueryDefinition = UseQueryDefinition ? _openedQueryDefinition : DefaultQueryDefinition;

        if (!ReferenceEquals(newQueryDefinition, SharedState.QueryDefinition))
        {
            SharedState.QueryDefinition = newQueryDefinition;
            SharedState.HasPendingChanges = true;
        }
    }

    /// <summary>
    /// The page is valid only when no errors remain: with the toggle on an opened definition is
    /// required, and a newly opened one must pass the rights check on its Filter.
    /// </summary>
    public override async Task<bool> EvaluatePage()
    {
        await _openOrCloseTask;
        Errors.Clear();

        if (UseQueryDefinition && _openedQueryDefinition is null)
        {
            Errors.Add(BestmixToken.UILabel_YouNeedToSelectAQueryDefinition);
        }

        if (_hasToValidateOpenedQueryDefinition && _openedQueryDefinition is not null)
        {
            if (await _validator.ValidateSelectedItemsRights(_openedQueryDefinition.Filter!))
            {
                // Passing once skips the check on later evaluations until another definition is
                // opened.
                _hasToValidateOpenedQueryDefinition = false;
            }
            else
            {
                Errors.Add(BestmixToken.UiLabel_SelectQueryDefinitionFilterEntitiesInsufficientRights);
            }
        }

        return !Errors.Any();
    }

    /// <summary>
    /// Closes the default first, then waits for queued work before closing the opened definition,
    /// so an open still in progress is closed as well.
    /// </summary>
    public override async Task Cleanup()
    {
        await ApiClient.Close(DefaultQueryDefinition);
        await _openOrCloseTask;
        if (_openedQueryDefinition is not null)
        {
            await ApiClient.Close(_openedQueryDefinition);
            _openedQueryDefinition = null;
        }
    }

    /// <summary>
    /// Waits for the queued open or close so the wizard sees the final _openedQueryDefinition, then
    /// raises pending changes and syncs the pages.
    /// </summary>
    private async Task SyncWizardPages()
    {
        await _openOrCloseTask;
        await Wizard.TriggerPendingChanges();
        await Wizard.SyncPages(false);
    }
}
