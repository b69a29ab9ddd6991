/*
 * Provides the shared base for the wizard's result page, which also acts as the wizard finisher.
 * Subclasses supply the grid context, the read permission and how to fetch items for a query
 * definition. OnInitialized wraps the subclass's grid context with an empty-state manager whose
 * callback picks Blocked, NoResults or Empty. OnActivated fetches items on first activation or
 * when the shared state flags a refetch. The edit page sets that flag whenever the filter changes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Wizard.Query;

public abstract class FindEntityResultViewModel : WizardPageViewModelBase, IWizardFinisher
{
    private readonly NorrorelTranslateToken _displayToken;
    
    public NorrorelTranslateToken HeaderToken => BestmixToken.UILabel_Results;
    public override NorrorelTranslateToken DisplayToken => BestmixToken.UILabel_Results;
    
    private NorrorelTranslateToken _useExistingQueryDefinitionToken;
    
    public NorrorelTranslateToken UseExistingQueryDefinitionToken
    {
        get => _useExistingQueryDefinitionToken;
        set {
			if (Equals(_useExistingQueryDefinitionToken, value)) return;
            _useExistingQueryDefinitionToken = value;
            OnPropertyChanged(nameof(UseExistingQueryDefinitionToken));
        }
    }
    
    private INorrorelGridContext _resultContext;

    public INorrorelGridContext ResultContext
    {
        get => _resultContext;
        private set {
			if (Equals(_resultContext, value)) return;
            _resultContext = value;
            OnPropertyChanged(nameof(ResultContext));
        }
    }
    
    private IEnumerable<ListObject> _resultItems;

    public IEnumerable<ListObject> ResultItems
    {
        get => _resultItems;
        private set {
			if (Equals(_resultItems, value)) return;
            _resultItems = value;
            OnPropertyChanged(nameof(ResultItems));
        }
    }
    
    public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.UILabel_Results;
    public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_Close;
    public bool FinishFast => false;

    /// <summary>
    /// Finishing does no extra work and always reports success.
    /// </summary>
    public Task<bool> OnFinish() => Task.FromResult(true);
    
    private readonly ISharedQueryDefinition _sharedState;
    
    protected FindEntityResultViewModel(ISharedQueryDefinition sharedState)
    {
        _displayToken = NorrorelDomainType.GetByType<ListQueryDefinition>().TranslateToken;
        _sharedState = sharedState;
    }
    
    protected abstract bool HasReadPermissionForDomainType { get; }
    
    protected abstract INorrorelGridContext GetResultContext();
    
    protected abstract Task<IEnumerable<ListObject>> GetResultItems(QueryDefinition queryDefinition);

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        ResultContext = GetResultContext()
            .WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(
                DetermineResultCtxCurrentEmptyStateCallback));
    }

    /// <summary>
    /// The checks run in order: a held state wins, then a missing read permission, then the
    /// no-results cases, and otherwise Empty.
    /// </summary>
    protected virtual void DetermineResultCtxCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
    {
        // When the manager is holding its current state, the callback leaves it unchanged.
        if (ctx.EmptyStatesManager.HoldCurrentState) return;
            
            if (!HasReadPermissionForDomainType)
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Blocked);
                return;
            }

            // With no items, a definition that has filters shows NoResults, while one with no
            // filters shows Empty. Active grid filters always give NoResults.
            if (gridFiltersActive || (ResultItems.Any() is false && _sharedState.QueryDefinition.Filter.FilterGroup.FiltersToUse.IsNullOrEmpty() is false))
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
                return;
            }
            
            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
    }

    public override async Task OnActivated()
    {
        // A null ResultItems means the page has never been activated, so the first activation
        // always fetches.
        if (ResultItems is null || _sharedState.HasToRefetchResultItems)
        {
            ResultItems = await GetResultItems(_sharedState.QueryDefinition);
            // Cleared after fetching so that returning to the page without any query edits reuses
            // the loaded items.
            _sharedState.HasToRefetchResultItems = false;
        }
    }
    
    /// <summary>
    /// Returns the ids in ResultItems order and re-enumerates the items on every call.
    /// </summary>
    public IEnumerable<int> GetResultItemsIds() => ResultItems.Select(item => item.Id);
}
