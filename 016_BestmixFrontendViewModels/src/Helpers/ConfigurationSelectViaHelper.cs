/*
 * Works out which entity ids a configuration's object slot should hold, based on its select-via
 * option: the ids stored on the configuration, a saved list selection, or a query definition run
 * through the API client. Selection and query-definition results are cached per id in two
 * dictionaries, and one single-slot semaphore guards both. UpdateConfigurationSelection clears the
 * query-definition cache when a refresh is requested. It then calls DetermineSelectedEntityIds and
 * overwrites the slot's stored ids with the result.
 */
using System.Linq;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using System.Collections.ObjectModel;
using Norrorel.Framework.ApiInterfaces;


namespace Bestmix.Frontend.ViewModels.Helpers;

public class ConfigurationSelectViaHelper
{
	/// <summary>
	/// Serializes all cache access. It is not reentrant, so UpdateConfigurationSelection must
	/// release it before calling DetermineSelectedEntityIds, or the second wait would never finish.
	/// </summary>
	private readonly SemaphoreSlim _determineSelectedEntityIdsLock = new SemaphoreSlim(1, 1);
	private readonly Dictionary<int, ReadOnlyCollection<int>> _queryDefinitionCacheById;
	private readonly Dictionary<int, ReadOnlyCollection<int>> _selectionCacheById;


	private readonly INorrorelApiClient _apiClient;


	public ConfigurationSelectViaHelper(INorrorelApiClient apiClient)
	{
		_apiClient = apiClient;
		_selectionCacheById = new Dictionary<int, ReadOnlyCollection<int>>();
		_queryDefinitionCacheById = new Dictionary<int, ReadOnlyCollection<int>>();
	}


	public async Task UpdateConfigurationSelection(Configuration configuration, ConfigurationObjectIndex objectIndex,

		string domainTypeName, bool isListControlViewModelInitialized = false)
	{
		// After the list control is initialized, only an explicit refresh flag forces the ids to
		// be recomputed.
		if (isListControlViewModelInitialized && !configuration.RefreshSelection) return;

		var refreshRequested = configuration.RefreshSelection;
		// The flag is reset before any await, so one request triggers one refresh.
		configuration.RefreshSelection = false;
		if (refreshRequested)
		{
			await _determineSelectedEntityIdsLock.WaitAsync();
			try
			{
				_queryDefinitionCacheById.Clear();
			}
			finally
			{
				_determineSelectedEntityIdsLock.Release();
			}
		}
		// ToList copies the ids before the clear below. In items mode the result is the same
		// EntityIds collection, and clearing it without the copy would empty the source too.
		var selectedEntityIds = (await DetermineSelectedEntityIds(configuration, objectIndex, domainTypeName)).ToList();
		var entityIdBlobCollection = configuration.GetEntityIdCollection(objectIndex);
		entityIdBlobCollection.EntityIds.Clear();
		entityIdBlobCollection.EntityIds.AddRange(selectedEntityIds);
	}


	public async Task<IReadOnlyCollection<int>> DetermineSelectedEntityIds(Configuration configuration,

		ConfigurationObjectIndex objectIndex, string domainTypeName)
	{
		await _determineSelectedEntityIdsLock.WaitAsync();

		try
		{
			var selectViaOptionName = configuration.Settings.GetSelectViaOptionName((int) objectIndex);
			if (BestmixSelectViaOptions.SelectViaItems(selectViaOptionName))
				return configuration.GetEntityIdCollection(objectIndex).EntityIds;

			if (selectViaOptionName == BestmixSelectViaOptions.Selections.Name)
			{
				// An unknown domain type throws, and the finally block still releases the
				// semaphore.
				int? selectionId = domainTypeName switch
				{
					"Recipe" => configuration.Settings.RecipeSelectionId,
					"Ration" => configuration.Settings.RationSelectionId,
					"Ingredient" => configuration.Settings.IngredientSelectionId,
					_ => throw new NotImplementedException($"Selecting EntityIds for Configuration via Selection not implemented for domain type '{domainTypeName}' yet.")
				};

				if (selectionId.HasValue)
				{
					// The cache is keyed by selection id, so configurations that share an id get
					// the same collection. Only the query-definition cache is cleared on refresh.
					if (_selectionCacheById.TryGetValue(selectionId.Value, out var cachedEntityIds))
						return cachedEntityIds;

					var listSelection =
						_apiClient.ListObjectCache.Get<ListSelection>(selectionId.Value, true);

					// A missing list selection caches an empty collection.
					var entityIds = new ReadOnlyCollection<int>(listSelection?.EntityIds.ToList() ?? []);
					_selectionCacheById.Add(selectionId.Value, entityIds);
					return entityIds;
				}

				// When no id is configured, an empty result is returned and not cached.
				return new ReadOnlyCollection<int>(new List<int>());
			}

			if (selectViaOptionName == BestmixSelectViaOptions.QueryDefinitions.Name)
			{
				int? queryDefinitionId = domainTypeName switch
				{
					"Recipe" => configuration.Settings.RecipeQueryDefinitionId,
					"Ration" => configuration.Settings.RationQueryDefinitionId,
					"Ingredient" => configuration.Settings.IngredientQueryDefinitionId,
					_ => throw new NotImplementedException($"Query definition for domain type '{domainTypeName}' is not implemented.")
				};

				if (queryDefinitionId.HasValue)
				{
					if (_queryDefinitionCacheById.TryGetValue(queryDefinitionId.Value, out var cachedEntityIds))
						return cachedEntityIds;

					var executor = new QueryDefinitionSelectionHelper(_apiClient).QueryExecutor(
						queryDefinitionId.Value);

					// A null query result becomes an empty collection, which stays cached until
					// the next refresh clears it.
					var entityIds = new ReadOnlyCollection<int>((await executor)?.ToList() ?? []);
					_queryDefinitionCacheById.Add(queryDefinitionId.Value, entityIds);
					return entityIds;
				}

				return new ReadOnlyCollection<int>(new List<int>());
			}

			// Any other option name falls back to the ids already stored.
			return configuration.GetEntityIdCollection(objectIndex).EntityIds;
		}
		finally
		{
			_determineSelectedEntityIdsLock.Release();
		}
	}
}
