/*
 * A wizard page view model that fills its list control from an asynchronous entities function and
 * reports the page invalid while the shared configuration holds no selected entity ids for its
 * object index. On view load it runs the function, repopulates the list, evaluates the page, runs
 * the base load and then selects folders. On activation it reruns the function only after the view
 * has loaded, when the shared state reports pending changes. Overlapping runs await one shared
 * task, and each completed run is recorded on the shared state.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Generic;

[UseViewFrom(typeof(SelectWithListControlPerfViewModel<>))]
public class SelectSubEntityWithListControlPerfViewModel<TList> : SelectWithListControlPerfViewModel<TList>
	where TList : class, IListObject, new()
{
	private readonly Func<Task<List<TList>>>? _entitiesFunction;
	private readonly ISharedSubEntitySharedState _sharedState;

	private bool _entitiesFunctionIsExecuting;
	private Task<List<TList>>? _executedEntitiesFunction;

	/// <summary>
	/// The entities of this page come from entitiesFunction, which is run on view load and again
	/// on activation after the shared settings changed.
	/// </summary>
	public SelectSubEntityWithListControlPerfViewModel(
		ISharedSubEntitySharedState sharedState,
		Bestmix.Domain.Enums.ConfigurationObjectIndex objectIndex,
		Norrorel.Framework.Enums.EntityPermission configurationEntitiesDataPermission,
		IEnumerable<TList>? entities,
		Norrorel.Framework.DynamicQueries.NorrorelFilter<TList>? filter,
		Norrorel.Framework.Frontend.Classes.Grid.INorrorelGridContext<TList>? overrideContext,
		Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken? domainTypeDisplayTokenOverwrite,
		bool mandatory,
		bool initializeOnEmptyList,
		Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper.EntityLockHelper? entityLockHelper,
		Func<Bestmix.Domain.DomainObjects.Configuration, Norrorel.Framework.DynamicQueries.NorrorelFilter<TList>>? getFilterAfterConfigurationSelected,
		bool ignoreConfigurationSelections,
		Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken? customHeader,
		Func<Task<List<TList>>>? entitiesFunction)
		: base(sharedState, objectIndex, configurationEntitiesDataPermission, true, entities, filter, overrideContext,
			domainTypeDisplayTokenOverwrite, mandatory, initializeOnEmptyList, entityLockHelper,
			getFilterAfterConfigurationSelected, ignoreConfigurationSelections, customHeader: customHeader)
	{
		_sharedState = sharedState;
		_entitiesFunction = entitiesFunction;
	}

	public override async Task OnViewLoaded()
	{
		await PopulateThroughEntitiesFunction();
		await base.OnViewLoaded();
		ListControlViewModel.FolderNavigation.SelectFolders();
	}

	public override async Task OnActivated()
	{
		// The first population is left to OnViewLoaded, and without an entities function the list
		// is never reloaded here.
		if (IsViewLoaded && _sharedState.HasPendingChanges && _entitiesFunction != null)
		{
			await PopulateThroughEntitiesFunction();
			// The shared flag is consumed here and this page's own pending-changes flag is raised
			// in its place.
			_sharedState.HasPendingChanges = false;
			HasPendingChanges = true;
		}

		await base.OnActivated();
	}

	private async Task PopulateThroughEntitiesFunction()
	{
		var entities = await ExecuteEntitiesFunction();
		ListControlViewModel.Repopulate(entities);
		await EvaluatePage();
	}

	private async Task<List<TList>> ExecuteEntitiesFunction()
	{
		Task<List<TList>> result;
		// When a run is still in flight, for example load and activation overlapping, its task is
		// awaited again instead of calling the function a second time.
		if (_entitiesFunctionIsExecuting)
		{
			result = _executedEntitiesFunction!;
		}
		else
		{
			// Assumes an entities function was passed; OnViewLoaded reaches this line without
			// checking for null.
			result = _executedEntitiesFunction = _entitiesFunction!();
			_entitiesFunctionIsExecuting = true;
		}

		List<TList> list;
		try
		{
			list = await result;
		}
		finally
		{
			// Cleared even when the function throws, so the next call starts a fresh run; the
			// exception still propagates, and HasExecutedEntitiesFunction stays unset.
			_entitiesFunctionIsExecuting = false;
		}
		_sharedState.HasExecutedEntitiesFunction = true;

		return list;
	}

	public override async Task<bool> EvaluatePage()
	{
		// Cleared first so that messages from an earlier evaluation do not remain.
		Errors.Clear();
		var valid = await base.EvaluatePage();
		// Checked only when the base validation passed: a null or empty id collection adds one
		// error and returns false.
		if (valid && _sharedState.Configuration.GetEntityIdCollection(ObjectIndex).EntityIds.IsNullOrEmpty())
		{
			Errors.Add(BestmixToken.ErrMsg_YouNeedToSelectAtLeastOneItem);
			valid = false;
		}

		return valid;
	}
}
