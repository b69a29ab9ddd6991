/*
 * Builds query filters for frontend list objects by combining a permission filter with
 * working-data-set customer and site limits and defaults for particular list types. CreateFilter
 * checks which interfaces and classes the list type can be assigned to, calls the matching Add
 * helpers that append to one shared list, and joins that list with And. The ingredient site
 * filters depend on a user setting and a feature permission, both read through ApplicationServices
 * on every call. FilterIngredientsBySite applies the same two conditions to an in-memory
 * collection, using ingredient ids returned by API functions.
 */
#region Using Directives

using System.Linq.Expressions;
using System.Reflection;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Norrorel.Framework.UserSettings;

using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.ListObjects.Procision;

using Newtonsoft.Json;

using static Norrorel.Framework.Frontend.ViewModels.Base.ViewModelBase;

#endregion

namespace Bestmix.Frontend.ViewModels.Helpers;

public static class FilterHelper
{
    /// <summary>
    /// Null when ApplicationServices is null, so every caller must allow for a missing context.
    /// </summary>
    private static INorrorelClientContext ClientContext =>
        ApplicationServices?.ClientContext;

    /// <summary>
    /// Falls back to PermissionSet.Unauthorized when there is no context, so permission checks
    /// still run.
    /// </summary>
    private static PermissionSet Permissions =>
        ClientContext?.Permissions ?? PermissionSet.Unauthorized;

    private static IUserSettingsService UserSettingsService =>
        ApplicationServices?.UserSettingsService;

    /// <summary>
    /// A CustomerId of -2 adds no customer filter. Any other id also matches records with
    /// CustomerId -1. For example, CustomerId 5 gives [5, -1], while CustomerId -1 gives just [-1]
    /// because the -1 is not added twice.
    /// </summary>
    public static void AddWorkingDataSetCustomerFilter(
        WorkingDataSet workingDataSet,
        List<INorrorelFilter> filtersToJoin)
    {
        if (workingDataSet.CustomerId == -2)
        {
            return;
        }

        List<int> customerIds = [workingDataSet.CustomerId];
        if (workingDataSet.CustomerId != -1)
        {
            customerIds.Add(-1);
        }

        filtersToJoin.Add(
            new NorrorelFilter<IHasCustomer>(x => x.CustomerId, customerIds));
    }

    public static void AddWorkingDataSetSiteFilter(
        WorkingDataSet workingDataSet,
        List<INorrorelFilter> filtersToJoin)
    {
        // A SiteId of zero or less adds no filter, so every site stays visible.
        if (workingDataSet.SiteId > 0)
        {
            filtersToJoin.Add(
                new NorrorelFilter<IHasSite>(x => x.SiteId, workingDataSet.SiteId));
        }
    }

    /// <summary>
    /// Like the strict site filter, but records whose SiteId is null also match. For example,
    /// SiteId 3 matches rows with SiteId 3 or rows with no SiteId.
    /// </summary>
    public static void AddWorkingDataSetOptionalSiteFilter(
        WorkingDataSet workingDataSet,
        List<INorrorelFilter> filtersToJoin)
    {
        if (workingDataSet.SiteId <= 0)
        {
            return;
        }

        var filter = new NorrorelFilter<IHasOptionalSiteId>(
            x => x.SiteId,
            workingDataSet.SiteId);

        // The Or field widens the equality check above so that records with no site are kept.
        filter.AddFilterField(
            NorrorelBooleanOperator.Or,
            x => x.SiteId,
            NorrorelFilterOperator.Equal,
            null);

        filtersToJoin.Add(filter);
    }

    public static NorrorelFilter<TList> GetMinimalOptimizationStatusFilter<TList>(
        BestmixFormulaOptimizationStatus minimalStatus) where TList : IHasOptimizationStatus
    {
        var statusFilters = new List<INorrorelFilter>();

        // Every status name returned for the minimum becomes its own equality filter. The filters
        // are Or-joined so that a record matches if it has any one of those statuses.
        var optimizationStatusNames = BestmixFormulaOptimizationStatus
            .GetByMinimumStatus(minimalStatus)
            .Select(s => s.Name);

        foreach (string statusName in optimizationStatusNames)
        {
            statusFilters.Add(
                new NorrorelFilter<IHasOptimizationStatus>(
                    po => po.OptimizationStatusName,
                    NorrorelFilterOperator.Equal,
                    statusName));
        }

        return new NorrorelFilter<TList>(
            NorrorelBooleanOperator.Or,
            statusFilters.ToArray());
    }

    public static NorrorelFilter<TListIngredient> GetIngredientSiteFilters<TListIngredient>()
        where TListIngredient :
        IHasSiteAvailabilityFlag,
            IHasAssignedToSiteFlag
    {
        // Both parts may be filters built with no fields when their setting or feature is off. The
        // And join then depends only on the part that holds a condition.
        return new NorrorelFilter<TListIngredient>(
            NorrorelBooleanOperator.And,
            GetIngredientSiteAvailabilityFilter<TListIngredient>(),
            GetIngredientAssignedToSiteFilter<TListIngredient>());
    }

    public static void AddIngredientSiteFilters(List<INorrorelFilter> filtersToJoin)
    {
        // Always builds the filter for ListIngredient, whatever list the caller is filling.
        filtersToJoin.Add(GetIngredientSiteFilters<ListIngredient>());
    }

    public static NorrorelFilter<TListIngredient> GetIngredientSiteAvailabilityFilter<TListIngredient>()
        where TListIngredient : IHasSiteAvailabilityFlag
    {
        // The availability condition is added only when the user has turned on the site
        // availability setting.
        if (IsIngredientSiteAvailabilityFilterChecked())
        {
            return new NorrorelFilter<TListIngredient>(
                x => ((IHasSiteAvailabilityFlag)x).IsAvailableForSelectedSite,
                NorrorelFilterOperator.Equal,
                true);
        }

        return new NorrorelFilter<TListIngredient>();
    }

    public static bool IsIngredientSiteAvailabilityFilterChecked()
    {
        // The stored setting is JSON text parsed as a nullable bool. A null anywhere in the
        // service chain, or a null result, gives false.
        return ApplicationServices?.UserSettingsService
                   ?.Data?
                   .GetValueForKey(UserSettingKey.UserSettingsIngredient_ApplySiteAvailabilityFilter
                                                 .Name)
                   .FromJson<bool?>() ?? false;
    }

    private static NorrorelFilter<TListIngredient> GetIngredientAssignedToSiteFilter<TListIngredient>()
        where TListIngredient : IHasAssignedToSiteFlag
    {
        if (HasFilterOnSiteFeature())
        {
            return new NorrorelFilter<TListIngredient>(
                x => ((IHasAssignedToSiteFlag)x).IsAssignedToSelectedSite,
                NorrorelFilterOperator.Equal,
                true);
        }

        return new NorrorelFilter<TListIngredient>();
    }

    public static bool HasFilterOnSiteFeature()
    {
        // Returns false when there is no application services object, client context or permission
        // set.
        return ApplicationServices?.ClientContext?.Permissions?
                                  .HasFeature(BestmixFeature.FilterOnSite) ?? false;
    }

    /// <summary>
    ///     Filters the supplied collection of ListIngredients by adding a site availability filter
    ///     and an assigned to site filter based on the provided site id. The site availability filter
    ///     checks if the ingredient is available for the site, while the assigned to site filter checks
    ///     if the ingredient is assigned to the site.
    /// </summary>
    /// <param name="listIngredients">
    ///     The supplied collection of ingredients.
    /// </param>
    /// <param name="siteId">
    ///     The id of the site to filter against.
    /// </param>
    /// <returns>
    ///     An IEnumerable of ListIngredients filtered.
    /// </returns>
    public static async Task<IEnumerable<ListIngredient>> FilterIngredientsBySite(
        IEnumerable<ListIngredient> listIngredients,
        int siteId)
    {
        FunctionResponse response;

        // Each enabled condition costs one API call for the given siteId. The API returns
        // ingredient ids as a JSON list, which is loaded into a HashSet for fast lookups.
        if (IsIngredientSiteAvailabilityFilterChecked())
        {
            response = await NorrorelApplication
                             .CurrentApplication
                             .ApiClient
                             .ExecuteFunction(
                                 ApiFunction.GetAllIngredientsAvailableForSite,
                                 new IngredientProductionProperty(),
                                 new FunctionArgument().WithInt(siteId));

            HashSet<int> availableIngredientsIds = new(
                response.Result.Json
                        .FromJson<List<int>>());

            // Each ingredient is cast to ListObject so its Id can be matched against the returned
            // ids.
            listIngredients = listIngredients.Where(
                x => availableIngredientsIds.Contains(((ListObject)x).Id));
        }

        if (HasFilterOnSiteFeature())
        {
            response = await NorrorelApplication
                             .CurrentApplication
                             .ApiClient
                             .ExecuteFunction(
                                 ApiFunction.GetIngredientsAssignedToSite,
                                 new Site(),
                                 new FunctionArgument().WithInt(siteId));

            HashSet<int> assignedIngredientsId = new(
                response.Result.Json
                        .FromJson<List<int>>());

            // An empty assignment set leaves the list unfiltered. With no ingredients assigned to
            // the site, all ingredients pass instead of none. This differs from the availability
            // step, where an empty set removes every ingredient.
            if (assignedIngredientsId.Any())
            {
                listIngredients = listIngredients.Where(
                    x => assignedIngredientsId.Contains(((ListObject)x).Id));
            }
        }

        // ToList runs the deferred Where clauses once, before returning, against the id sets
        // captured above.
        return listIngredients.ToList();
    }

    public static NorrorelFilter<TList> CreateFilter<TList>(
        EntityPermission requiredEntityPermission,
        bool addBlockedRecipeFilter = false)
        where TList : IListObject
    {
        // The working data set is built from the current client context on each call. Its customer
        // and site reflect the moment the filter is created.
        WorkingDataSet workingDataSet = new(ClientContext);

        List<INorrorelFilter> filterList = [];
        // The security filter is always added first. Any permission other than Read or Update
        // throws, so CreateFilter throws for those as well.
        AddSecurityFilter<TList>(requiredEntityPermission, filterList);

        if (typeof(IHasCustomer).IsAssignableFrom(typeof(TList)))
        {
            AddWorkingDataSetCustomerFilter(workingDataSet, filterList);
        }

        // IHasSite is checked before IHasOptionalSiteId. A type that implements both gets only the
        // strict site filter, which does not accept a null site.
        if (typeof(IHasSite).IsAssignableFrom(typeof(TList)))
        {
            AddWorkingDataSetSiteFilter(
                workingDataSet,
                filterList);
        }
        else if (typeof(IHasOptionalSiteId).IsAssignableFrom(typeof(TList)))
        {
            AddWorkingDataSetOptionalSiteFilter(
                workingDataSet,
                filterList);
        }

        if (typeof(IListFormula).IsAssignableFrom(typeof(TList)))
        {
            // Blocked recipes are hidden only when the caller asks for it, the user lacks the
            // ignore-blocked-recipe permission (checked with false as its second argument), and
            // the list type is a ListRecipe.
            if (addBlockedRecipeFilter
                && !Permissions.HasFunctionPermission(
                    BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe,
                    false)
                && typeof(ListRecipe).IsAssignableFrom(typeof(TList)))
            {
                // Do not show blocked recipes
                var listRecipeFilter = new NorrorelFilter<ListRecipe>(
                    x => x.BlockedRecipe,
                    NorrorelFilterOperator.Equal,
                    false);
                filterList.Add(listRecipeFilter);
            }
        }

        // This default applies to every ListLot-assignable type, and no parameter here turns it
        // off.
        if (typeof(ListLot).IsAssignableFrom(typeof(TList)))
        {
            // By default do not show archived lots
            var listLotFilter = new NorrorelFilter<ListLot>(
                ll => ll.IsArchived,
                NorrorelFilterOperator.Equal,
                false);

            filterList.Add(listLotFilter);
        }

        if (typeof(ListIngredient).IsAssignableFrom(typeof(TList)))
        {
            // The same site filters as GetIngredientSiteFilters, so ingredient lists follow the
            // user setting and the FilterOnSite feature.
            filterList.Add(GetIngredientSiteFilters<ListIngredient>());
        }

        // All collected filters must hold together. A type that matches no check above is filtered
        // only by the security condition.
        return new NorrorelFilter<TList>(NorrorelBooleanOperator.And, filterList.ToArray());
    }

    public static void AddSecurityFilter<TSecurityItem>(
        EntityPermission requiredEntityPermission,
        List<INorrorelFilter> filtersToJoin)
        where TSecurityItem : ISecurityItem
    {
        // Read and Update each map to the item's matching permission flag being true.
        switch (requiredEntityPermission)
        {
            case EntityPermission.Read:
                filtersToJoin.Add(
                    new NorrorelFilter<TSecurityItem>(
                        x => x.HasReadPermission,
                        NorrorelFilterOperator.Equal,
                        true));
                break;

            case EntityPermission.Update:
                filtersToJoin.Add(
                    new NorrorelFilter<TSecurityItem>(
                        x => x.HasUpdatePermission,
                        NorrorelFilterOperator.Equal,
                        true));
                break;

            default:
                throw new NotImplementedException(
                    $"EntityPermission {requiredEntityPermission} hasn't been implemented yet.");
        }
    }
}
