/*
 * Runs the wizard step where the user builds a query filter and keeps that filter in step with the
 * query definition held in shared wizard state. The constructor starts building the query control
 * without awaiting it. Any later step that loads a filter into the control first waits for that
 * task. OnInitialized loads the stored filter, marks the shared state as initialized and re-syncs
 * the wizard pages. UpdateState carries changes both ways and flags the result items for refetch.
 * EvaluatePage collects error tokens for an incomplete query and for groups that exceed a material
 * limit.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Validators.QueryDefinitions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers.Factories;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Wizard.Query;

public class EditQueryViewModel : WizardPageViewModelBase
{
    /// <summary>
    /// State shared with the other wizard pages. This page writes the filter JSON and the refetch
    /// flag into it, and the result page reads the flag to decide whether to reload.
    /// </summary>
    private readonly ISharedQueryDefinition _sharedState;
    private readonly BestmixQueryDefinitionType _queryDefinitionType;
    private readonly QueryDefinitionValidator _validator;
    /// <summary>
    /// Holds the control-building task so that LoadFilterToQueryDefinitionViewModel can wait for it
    /// before it uses the control.
    /// </summary>
    private readonly Task _initializeControlTask;
    
    private QueryDefinitionControlViewModel _queryDefinitionControlViewModel;
    public QueryDefinitionControlViewModel QueryDefinitionControlViewModel 
	{
        get => _queryDefinitionControlViewModel;
        set {
			if (Equals(_queryDefinitionControlViewModel, value)) return;
            _queryDefinitionControlViewModel = value;
            OnPropertyChanged(nameof(QueryDefinitionControlViewModel));
        }
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Query;
    
    public EditQueryViewModel(ISharedQueryDefinition sharedState, BestmixQueryDefinitionType queryDefinitionType)
    {
        _sharedState = sharedState;
        _queryDefinitionType = queryDefinitionType;
        _validator = new QueryDefinitionValidator(this, this.ApiClient.ListObjectCache, Permissions);
        // A constructor cannot await, so the task is started here and kept, not awaited.
        _initializeControlTask = InitializeQueryDefinitionControlViewModel();
        
        Header = BestmixToken.Uilabel_QueryDefinition_SetUpQuery;
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        await LoadFilterToQueryDefinitionViewModel();
        
        // Set only after the filter has loaded, so EvaluatePage stops reporting the "not
        // initialized" error from this point on.
        _sharedState.QueryDefinitionInitialized = true;
        
        await Wizard.SyncPages(errorHandling: false);
    }

    private async Task InitializeQueryDefinitionControlViewModel()
    {
        // The lambda is evaluated lazily, so the factory sees the definition as it is at call
        // time. A new definition counts as not private whatever IsPrivate says.
        Func<bool> isQueryDefinitionPrivate = () => !_sharedState.QueryDefinition.IsNew && _sharedState.QueryDefinition.IsPrivate;
        var factory = await GetViewModelFactoryBasedOnQueryDefinitionType(_queryDefinitionType, isQueryDefinitionPrivate);
        var dtoMapper = factory.CreateViewModelToDtoMapper();

        QueryDefinitionControlViewModel = new QueryDefinitionControlViewModel(
            this,
            factory,
            dtoMapper,
            _queryDefinitionType,
            processGeneratedJson: async json =>
            {
                // JSON built by the control is stored in the shared definition first. The control
                // is then reloaded from that definition's Filter, so it shows what was stored.
                _sharedState.QueryDefinition.SetFilterJson(json);
                await QueryDefinitionControlViewModel.LoadFilter(_sharedState.QueryDefinition.Filter, false);
            });
    }

    public override async Task UpdateState()
    {
        if (_sharedState.QueryDefinition is not null)
        {
            if (_sharedState.HasPendingChanges)
            {
                // When the shared state reports pending changes, they are pushed into the control.
                // The flag is cleared so they are not reloaded on the next call, and the results
                // are marked stale.
                await LoadFilterToQueryDefinitionViewModel();
                _sharedState.HasPendingChanges = false;
                _sharedState.HasToRefetchResultItems = true;
            }

            if (QueryDefinitionControlViewModel.HasChanges)
            {
                // The filter combines the control's DTO, the definition's domain subtype name and
                // the selected customer-specific filter name.
                var filter = QueryDefinitionHelper.GetFilterBasedOnQueryDefinitionType(QueryDefinitionControlViewModel.GetFilterDto(), _sharedState.QueryDefinition.DomainSubTypeName, QueryDefinitionControlViewModel.SelectedCustomerSpecificFilterName);
                _sharedState.QueryDefinition.SetFilterJson(filter);
                _sharedState.HasToRefetchResultItems = true;
                // Resetting the change state stops the next UpdateState from writing the same
                // filter again and forcing another refetch.
                QueryDefinitionControlViewModel.SetStateToNoChanges();
            }
        }
    }

    public override Task<bool> EvaluatePage()
    {
        // Cleared on every evaluation so that errors from an earlier pass do not persist.
        Errors.Clear();
        QueryDefinitionControlViewModel?.ShowValidationErrors();
        
        // Before initialization there is no loaded filter to validate, so only this one error is
        // returned.
        if (!_sharedState.QueryDefinitionInitialized)
        {
            Errors.Add(BestmixToken.UILabel_TheQueryDefinitionHasNotBeenInitialized);
            return Task.FromResult(false);
        }
        
        var queryDefinition = _sharedState.QueryDefinition;
        
        if (!_validator.ValidateQueryIsComplete(queryDefinition)) Errors.Add(BestmixToken.UILabel_TheQueryYouBuiltIsNotComplete);

        // Each failing result adds one error with two parameters: the group's material limit and
        // the translated logical operator parsed from the result's operator name.
        foreach (var validationResult in _validator.ValidateMaximumMaterialCount(queryDefinition))
        {
            if (!validationResult.IsValid)
            {
                var operatorEnum = NorrorelEnum.GetByName<DialogLogicalOperator>(validationResult.FilterLogicalOperatorName);
                
                Errors.Add(new TokenWithParameters(BestmixToken.ErrMsg_CannotSelectMoreThanXMaterials)
                    .WithParameter(validationResult.MaximumNumberOfMaterials.ToString())
                    .WithParameter(operatorEnum.TranslateToken));
            }
        }
        
        // The page passes only when none of the checks above added an error.
        return Task.FromResult(Errors.Any() is false);
    }

    private async Task LoadFilterToQueryDefinitionViewModel()
    {
        await _initializeControlTask;
        await QueryDefinitionControlViewModel.LoadFilter(_sharedState.QueryDefinition.Filter, true);
    }

    private async Task<IViewModelFactory> GetViewModelFactoryBasedOnQueryDefinitionType(BestmixQueryDefinitionType queryDefinitionType, Func<bool> isQueryDefinitionPrivate)
    {
        // The compliance-settings and compendium flags are always false for this page.
        return await QueryViewModelFactory.CreateInstance(
            this,
            isQueryDefinitionPrivate,
            queryDefinitionType,
            isComplianceSettingsQueryDefinition: false,
            buildFilterForCompendium: false);
    }
}
