/*
 * Decides whether each dashboard tile may be shown to the current user and fills in its display
 * text, image and refresh behaviour. The entry point dispatches on the tile's type name to one
 * processor per type. Every processor first runs permission checks against the client context and
 * returns false as soon as one fails. Query tiles also get a refresh delegate that runs a stored
 * query on the server and keeps only the recipes the user may see. That delegate is started during
 * processing without being awaited, so the tile reports itself busy until the data arrives.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Dashboard;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.QueryDefinitions;
using Bestmix.Domain.Helpers;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using System;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain.ApiFunctions;
using Norrorel.Framework.Extensions;
using NorrorelEnums = Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Startup
{
    public class BestmixDashboardTileProcessor : OverwritableObjectWithListObjects, INorrorelDashboardTileProcessor
    {
        #region Fields
        private readonly INorrorelClientContext _clientContext;
        private readonly INorrorelApiClient _apiClient;
        /// <summary>
        /// Optional handler given to query list tiles as their click action; it stays null when the
        /// caller omits it.
        /// </summary>
        private readonly Func<NorrorelDashboardTile, IListObject, Task> _queryListItemDoubleClickDelegate;

        public BestmixDashboardTileProcessor(INorrorelClientContext clientContext,
        INorrorelApiClient apiClient, 
        Func<NorrorelDashboardTile, IListObject, Task> queryListItemDoubleClickDelegate = null)
        {
            _clientContext = clientContext;
            _apiClient = apiClient;
            _queryListItemDoubleClickDelegate = queryListItemDoubleClickDelegate;
        }
        #endregion

        #region Methods

        #region Interface INorrorelDashboardTileProcessor Members
        public bool ProcessTileAndCheckPermissions(NorrorelDashboardTile tile)
        {
            // Tile types are matched as exact strings, and any type not listed here throws instead
            // of returning false.
            switch (tile.TileTypeName)
            {
                case "Shortcut":
                    return ProcessShortcutTile(tile);
                case "Task":
                    return ProcessTaskTile(tile);
                case "QueryNumber":
                    return ProcessQueryNumberTile(tile);
                case "QueryList":
                    return ProcessQueryListTile(tile);
                default:
                    throw new NotImplementedException($"BestmixDashboardTileProcessor.ProcessTileAndCheckPermissions for tile '{tile.TileName}' does not support '{tile.TileTypeName}' yet");
            }
        }

        /// <summary>
        /// The checks run in order and stop at the first failure: a null domain type or one not
        /// shown in navigation, then navigate permission, navigate feature, application settings,
        /// and finally the price permission for types that require it.
        /// </summary>
        public bool HasPermissionOnDomainType(NorrorelDomainType domainType)
        {
            if (domainType?.ShowInNavigation != true)
            {
                return false;
            }

            if (!_clientContext.Permissions.HasNavigatePermission(domainType))
            {
                return false;
            }
            
            if (!_clientContext.Permissions.HasNavigateFeature(domainType))
            {
                return false;
            }
            
            if (!ApplicationSettingViewModelHelper.ShouldDomainTypeBeAvailable(new ApplicationSettings(_clientContext), _clientContext.Permissions, domainType))
            {
                return false;
            }
            
            // Only domain types whose required function permission is the show-prices one are
            // affected here; every other domain type passes this check.
            if (domainType.RequiresFunctionPermissionName == NorrorelFunctionPermission.ShowPrices.Name && !_clientContext.Permissions.ShowPrices)
            {
                return false;
            }

            return true;
        }
        #endregion Interface INorrorelDashboardTileProcessor Members

        private bool ProcessShortcutTile(NorrorelDashboardTile tile)
        {
            // A null result from the name lookup makes the permission check return false, so the
            // null-conditional accesses below never see null.
            var domainType = NorrorelDomainType.GetByName(tile.TileName);
            if (!HasPermissionOnDomainType(domainType))
            {
                return false;
            }

            tile.DisplayValue = domainType?.TranslateTokenPlural.TokenTranslatedValue;
            tile.Image = domainType?.Image;
            return true;
        }

        private bool ProcessTaskTile(NorrorelDashboardTile tile)
        {
            // The list object lookup uses the tile Id as the task definition id; a missing entry
            // or one blocked by security hides the tile before the server is asked for the full
            // definition.
            var listTaskDefinition = GetListObject<ListTaskDefinition>(tile.Id);
            if (listTaskDefinition == null || listTaskDefinition.BlockedBySecurity)
            {
                return false;
            }
            
            if (!HasPermissionOnTaskDefinition(tile.Id))
            {
                return false;
            }

            tile.Image = BestmixDomainType.TaskDefinition.Image;
            tile.DisplayValue = listTaskDefinition.DescriptionOrNoDescription;
            return true;
        }

        /// <summary>
        /// Loads the full task definition from the API and checks its actions in order. An empty
        /// action list returns true.
        /// </summary>
        public bool HasPermissionOnTaskDefinition(int taskId)
        {
            TaskDefinition taskDefinition = null;
            // The async API call is run on the thread pool and blocked on with Wait, so this
            // method stays synchronous for its callers.
            Task.Run(async () => taskDefinition = await _apiClient.Get<TaskDefinition>(taskId)).Wait();

            foreach (var taskDefinitionAction in taskDefinition.TaskDefinitionActions)
            {
                NorrorelEnum norrorelConfigurationComposedType = null;

                // The first external link action grants access at once, so any actions after it
                // are not checked.
                if (taskDefinitionAction.TypeName == NorrorelEnums.TaskDefinitionType.ExternalLink.Name)
                {
                    return true;
                }

                // Every non-link action needs read permission on its configuration before its item
                // type is looked at.
                if (!_clientContext.Permissions.HasDataPermission(taskDefinitionAction.Configuration, EntityPermission.Read))
                {
                    return false;
                }

                // Export, import and report actions turn their item name into the matching item
                // type enum, which is then mapped to a configuration composed type for the price
                // check below.
                if (taskDefinitionAction.TypeName == NorrorelEnums.TaskDefinitionType.Export.Name)
                {
                    norrorelConfigurationComposedType = TaskDefinitionHelper.GetConfigurationComposedTypeByTaskDefinitionItemType(NorrorelEnum.GetByName<TaskDefinitionExportType>(taskDefinitionAction.ItemName));
                }
                if (taskDefinitionAction.TypeName == NorrorelEnums.TaskDefinitionType.Import.Name)
                {
                    norrorelConfigurationComposedType = TaskDefinitionHelper.GetConfigurationComposedTypeByTaskDefinitionItemType(NorrorelEnum.GetByName<TaskDefinitionImportType>(taskDefinitionAction.ItemName));
                }
                if (taskDefinitionAction.TypeName == NorrorelEnums.TaskDefinitionType.Report.Name)
                {
                    norrorelConfigurationComposedType = TaskDefinitionHelper.GetConfigurationComposedTypeByTaskDefinitionItemType(NorrorelEnum.GetByName<TaskDefinitionReportType>(taskDefinitionAction.ItemName));
                }

                // Without the show-prices permission, any action whose composed type is one of the
                // price or project reports, exports or imports listed here hides the whole task
                // tile.
                if (!_clientContext.Permissions.ShowPrices)
                {
                    if (norrorelConfigurationComposedType.Name == BestmixConfigurationComposedType.ItemReportRecipeProjects.Name ||
                        norrorelConfigurationComposedType.Name == BestmixConfigurationComposedType.ItemReportRationProjects.Name ||
                        norrorelConfigurationComposedType.Name == BestmixConfigurationComposedType.ListReportRecipePrices.Name ||
                        norrorelConfigurationComposedType.Name == BestmixConfigurationComposedType.ListReportProductPrices.Name ||
                        norrorelConfigurationComposedType.Name == BestmixConfigurationComposedType.ListReportIngredientPrices.Name ||
                        norrorelConfigurationComposedType.Name == BestmixConfigurationComposedType.ExportRationProjects.Name ||
                        norrorelConfigurationComposedType.Name == BestmixConfigurationComposedType.ExportRecipeProjects.Name ||
                        norrorelConfigurationComposedType.Name == BestmixConfigurationComposedType.ExportRecipePrices.Name ||
                        norrorelConfigurationComposedType.Name == BestmixConfigurationComposedType.ImportIngredientPrices.Name ||
                        norrorelConfigurationComposedType.Name == BestmixConfigurationComposedType.ExportIngredientPrices.Name)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Only read permission on the cached list query definition is checked; the query itself is
        /// not run here.
        /// </summary>
        public bool HasPermissionOnQueryDefinition(int queryDefinitionId)
        {
            var listQueryDefinition = GetListObject<ListQueryDefinition>(queryDefinitionId);
            if (!_clientContext.Permissions.HasDataPermission(listQueryDefinition, EntityPermission.Read))
            {
                return false;
            }

            return true;
        }

        private bool ProcessQueryNumberTile(NorrorelDashboardTile tile)
        {
            var listQueryDefinition = GetListObject<ListQueryDefinition>(tile.Id);
            if (listQueryDefinition == null || listQueryDefinition.BlockedBySecurity)
            {
                return false;
            }

            if (!HasPermissionOnQueryDefinition(tile.Id))
            {
                return false;
            }
            
            tile.DisplayValue = listQueryDefinition.DescriptionOrNoDescription;
            // The refresh delegate is stored so the tile can reload itself later, and it is also
            // started at once. Its Task is not awaited, so this method returns true while the
            // count is still loading.
            tile.Refresh = RefreshQueryNumberTile;
            tile.Refresh.Invoke(tile);

            return true;
        }

        private async Task RefreshQueryNumberTile(NorrorelDashboardTile tile)
        {
            tile.IsBusy = true;
            var recipes = await GetRecipesForQueryDefinition(tile.Id);
            // The tile's tag holds only the number of visible recipes, for example 1 when the
            // query matched recipes 3 and 7 but the user has no permission on 7.
            tile.Tag = recipes.Count();
            tile.IsBusy = false;
        }
        
        /// <summary>
        /// Runs the stored query on the server by id and reads the matching ids from the JSON
        /// result. It then loads all list recipes and keeps those whose id is in that set and whose
        /// permission is not None. Example: ids {3, 7} and recipes 3 (Read), 5 (Read), 7 (None)
        /// give [3]. An unsuccessful response yields an empty list.
        /// </summary>
        private async Task<List<ListRecipe>> GetRecipesForQueryDefinition(int queryDefId)
        {
            var response = await _apiClient.ExecuteFunction(ApiFunction.ExecuteSpecifiedQuery, new QueryDefinition(), new FunctionArgument().WithInt(queryDefId));
            if (response.Success)
            {
                var executeQueryResponse = response.Result.Json.FromJson<ExecuteQueryResponse>();
                // A hash set keeps the membership test in the filter below cheap when the query
                // returns many ids.
                var listOfQueryIds = executeQueryResponse.Ids.ToHashSet();

                var recipes = await _apiClient.GetListObjects<ListRecipe>();
                return recipes.Where(x => listOfQueryIds.Contains(x.Id)).Where(x => x.Permission != EntityPermission.None).ToList();
            }

            return new List<ListRecipe>();
        }

        private bool ProcessQueryListTile(NorrorelDashboardTile tile)
        {
            var listQueryDefinition = GetListObject<ListQueryDefinition>(tile.Id);
            if (listQueryDefinition == null || listQueryDefinition.BlockedBySecurity)
            {
                return false;
            }

            if (!HasPermissionOnQueryDefinition(tile.Id))
            {
                return false;
            }

            tile.DisplayValue = listQueryDefinition.DescriptionOrNoDescription;
            tile.Refresh = RefreshQueryListTile;
            // The click action may be null when no double-click handler was given to the
            // constructor.
            tile.ClickAction = _queryListItemDoubleClickDelegate;
            tile.Refresh.Invoke(tile);

            return true;
        }

        private async Task RefreshQueryListTile(NorrorelDashboardTile tile)
        {
            tile.IsBusy = true;
            var recipes = await GetRecipesForQueryDefinition(tile.Id);
            // Unlike the number tile, the list tile keeps the filtered recipe list itself in its
            // tag.
            tile.Tag = recipes;
            tile.IsBusy = false;
        }
        #endregion Methods
    }
}
