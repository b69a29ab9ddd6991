/*
 * Runs the SelectProductsBasedOnSelectedRecipes shared function for the shared configuration,
 * deserializes its JSON result into ListProduct items and loads them into the list control. It
 * shares an ISharedProductsConfiguration object with the recipe page, which sets RefreshProducts
 * and HasPendingChanges to request a new fetch. A fetch runs when the view loads, when the page is
 * activated with pending changes, and during page evaluation when RefreshProducts is set.
 * Evaluation also fails unless the configuration holds at least one selected id for this page's
 * ObjectIndex. Leaving the page clears RefreshProducts.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Configurations;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Generic;
using Newtonsoft.Json;
using System.Linq.Expressions;

namespace Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

[UseViewFrom(typeof(SelectWithListControlPerfViewModel<>))]
public class SelectProductsPerfViewModel : SelectWithListControlPerfViewModel<ListProduct>
{
    /// <summary>
    /// When false, EvaluatePage returns false at once and OnActivated never refetches; the
    /// constructor default is true.
    /// </summary>
    private readonly bool _populateViaRecipeSelection;
    private readonly ISharedProductsConfiguration _sharedState;

    /// <summary>
    /// This flag and the task below let overlapping calls to ExecuteEntitiesFunction await one
    /// running server call instead of starting a second.
    /// </summary>
    private bool _entitiesFunctionIsExecuting;
    private Task<List<ListProduct>> _executedEntitiesFunction;

    #region ctor

    public SelectProductsPerfViewModel(ISharedConfiguration sharedState, ConfigurationObjectIndex objectIndex,
        EntityPermission configurationEntitiesDataPermission, IEnumerable<ListProduct>? entities = null,
        NorrorelFilter<ListProduct>? filter = null, INorrorelGridContext<ListProduct>? overrideContext = null,
        NorrorelTranslateToken? domainTypeDisplayTokenOverwrite = null, bool mandatory = true,
        bool initializeOnEmptyList = false, EntityLockHelper? entityLockHelper = null,
        Func<Configuration, NorrorelFilter<ListProduct>>? getFilterAfterConfigurationSelected = null,
        bool ignoreConfigurationSelections = false, bool populateViaRecipeSelection = true)
        : base(sharedState,
            objectIndex,
            configurationEntitiesDataPermission,
            true,
            entities,
            filter,
            overrideContext,
            domainTypeDisplayTokenOverwrite,
            mandatory,
            initializeOnEmptyList,
            entityLockHelper,
            getFilterAfterConfigurationSelected,
            ignoreConfigurationSelections)
    {
        _populateViaRecipeSelection = populateViaRecipeSelection;
        // sharedState must implement ISharedProductsConfiguration; otherwise the cast leaves the
        // field null and every later access throws.
        _sharedState = (sharedState as ISharedProductsConfiguration)!;

        _entitiesFunctionIsExecuting = false;
        _executedEntitiesFunction = null;
    }

    #endregion

    #region event

    public override async Task OnViewLoaded()
    {
        // The list is filled before the base load runs, and folders are selected only after both
        // have finished.
        await PopulateThroughEntitiesFunction();

        await base.OnViewLoaded();

        ListControlViewModel.FolderNavigation.SelectFolders();
    }

    public override async Task OnActivated()
    {
        // All four conditions are needed; before the view is loaded, OnViewLoaded does the fetch
        // instead.
        if (IsViewLoaded && _sharedState.HasPendingChanges && _populateViaRecipeSelection &&
            _sharedState.RefreshProducts)
        {
            await PopulateThroughEntitiesFunction();
            // The shared flag is consumed so a later activation does not fetch again, and this
            // page is marked changed instead.
            _sharedState.HasPendingChanges = false;
            HasPendingChanges = true;
        }

        await base.OnActivated();
    }

    public override async Task<bool> OnLeave(WizardPageDirection direction)
    {
        // This is cleared in either direction, so coming back only refetches if the recipe page
        // sets it again.
        _sharedState.RefreshProducts = false;

        return await base.OnLeave(direction);
    }

    #endregion

    private async Task PopulateThroughEntitiesFunction()
    {
        var result = await ExecuteEntitiesFunction();
        ListControlViewModel.Repopulate(result);
        await EvaluatePage();
    }

    private async Task<List<ListProduct>> ExecuteEntitiesFunction()
    {
        Task<List<ListProduct>> functionResult;

        // A call made while another is running reuses that task, so both callers get the same
        // list.
        if (_entitiesFunctionIsExecuting)
        {
            functionResult = _executedEntitiesFunction;
        }
        else
        {
            _entitiesFunctionIsExecuting = true;
            _executedEntitiesFunction = GetProductsFromRecipeSelection();

            functionResult = _executedEntitiesFunction;
        }

        List<ListProduct> result;
        try
        {
            result = await functionResult;
        }
        finally
        {
            // Resetting in finally keeps a failed call from blocking later ones; the exception
            // still propagates and skips the two shared flags below.
            _entitiesFunctionIsExecuting = false;
        }
        _sharedState.HasExecutedEntitiesFunction = true;
        _sharedState.IndividualSelectionChanged = true;

        return result;
    }

    private async Task<List<ListProduct>> GetProductsFromRecipeSelection()
    {
        // The version count comes from the shared state, which the recipe page's numeric field
        // writes.
        var functionArg = new SelectProductsBasedOnSelectedRecipesArg(false, true, _sharedState.NumberOfVersions);
        // The function result carries the product list as a JSON string.
        return (await ExecuteSharedFunction(SharedFunction.SelectProductsBasedOnSelectedRecipes,
                _sharedState.Configuration, functionArg)).Result.Json
            .FromJson<List<ListProduct>>();
    }

    #region frontend functions

    public override async Task<bool> EvaluatePage()
    {
        Errors.Clear();

        // With recipe-based population off, the page never validates.
        if (!_populateViaRecipeSelection)
        {
            return false;
        }

        // Before the view loads, the fetched list is discarded; only the shared flags set by
        // ExecuteEntitiesFunction take effect.
        if (!IsViewLoaded)
        {
            await ExecuteEntitiesFunction();
        }
        else
        {
            if (_sharedState.RefreshProducts)
            {
                // The flag is cleared before fetching, so a failing fetch is not retried on the
                // next evaluation.
                _sharedState.RefreshProducts = false;
                var result = await ExecuteEntitiesFunction();
                ListControlViewModel.Repopulate(result);
            }
        }

        var pageEvaluationResult = await base.EvaluatePage();

        //in addition to the base validation, we also require that at least one item is selected
        if (pageEvaluationResult &&
            _sharedState.Configuration.GetEntityIdCollection(this.ObjectIndex).EntityIds.IsNullOrEmpty())
        {
            Errors.Add(BestmixToken.ErrMsg_YouNeedToSelectAtLeastOneItem);
            pageEvaluationResult = false;
        }

        return pageEvaluationResult;
    }

    #endregion
}
