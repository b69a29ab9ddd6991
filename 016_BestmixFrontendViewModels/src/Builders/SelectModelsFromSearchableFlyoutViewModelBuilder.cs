/*
 * Builds searchable select-from-list flyout view models, either for a list object type known at
 * compile time or for one known only from a domain type at runtime. The runtime path uses
 * reflection to close the private generic InternalCreate over the domain's list object type. Both
 * paths end by constructing SelectModelsFromSearchableFlyoutViewModel<T>, which gets its list
 * items, saved selections and query definitions from the current application's API client.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Helpers;
using System.Reflection;

namespace Bestmix.Frontend.ViewModels.Builders;

public static class SelectModelsFromSearchableFlyoutViewModelBuilder
{
    /// <summary>
    /// Evaluated on each access, so it always uses the API client of whatever application is
    /// current at call time.
    /// </summary>
    private static INorrorelApiClient ApiClient => NorrorelApplication.CurrentApplication.ApiClient;

    public static ISelectModelsFromSearchableFlyoutViewModel Create(NorrorelDomainType domainType)
    {
        var listType = domainType?.ListObjectType;

        // The closure captures listType and fetches untyped list objects. Nothing is loaded until
        // the view model invokes it. Image, token and flag options stay at their defaults on this
        // path.
        return InvokeInternalCreate(listType, async () => await ApiClient.GetListObjects(listType));
    }

    public static ISelectModelsFromSearchableFlyoutViewModel Create<T>(Func<Task<IEnumerable<T>>> listItemsProvider = null, NorrorelImage image = null, NorrorelTranslateToken displayToken = null, bool isSortedList = false, bool withCustomImage = false, SelectGridOptions selectGridOptions = null, bool withSelectFromList = true, ViewModelBase parentViewModel = null) where T : class, IListObject
	{
        var queryDefinitionSelectionHelper = new QueryDefinitionSelectionHelper(ApiClient);

        // With no provider given, the default fetches all list objects of T.
        var retval = new SelectModelsFromSearchableFlyoutViewModel<T>(listItemsProvider != null ? listItemsProvider : async () => await ApiClient.GetListObjects<T>(), SelectionsProvider, QueryDefinitionsProvider, queryDefinitionSelectionHelper.QueryExecutor, image, displayToken, isSortedList, withCustomImage, selectGridOptions, withSelectFromList);

        // when given a parent, set it
        if (parentViewModel is not null)
            retval.SetParentConductor(parentViewModel);

        return retval;
    }

    private static async Task<IEnumerable<ISelection>> SelectionsProvider() => await ApiClient.GetListObjects<ListSelection>();
    private static async Task<IEnumerable<IQueryDefinition>> QueryDefinitionsProvider() => await ApiClient.GetListObjects<ListQueryDefinition>();

    private static ISelectModelsFromSearchableFlyoutViewModel InvokeInternalCreate(Type listType, Func<Task<IEnumerable<IListObject>>> listItemsProvider, NorrorelImage image = null, NorrorelTranslateToken displayToken = null, bool isSortedList = false, bool withCustomImage = false)
    {
        // Looks up InternalCreate by name with static non-public flags. Invoke passes the array
        // positionally, so its order must match InternalCreate's parameter list exactly.
        return (ISelectModelsFromSearchableFlyoutViewModel)typeof(SelectModelsFromSearchableFlyoutViewModelBuilder)
            .GetMethod(nameof(InternalCreate), BindingFlags.Static | BindingFlags.NonPublic)
            .MakeGenericMethod(listType).Invoke(null, new object[] { listItemsProvider, image, displayToken, isSortedList, withCustomImage });
    }

    private static SelectModelsFromSearchableFlyoutViewModel<T> InternalCreate<T>(Func<Task<IEnumerable<IListObject>>> listItemsProvider, NorrorelImage image = null, NorrorelTranslateToken displayToken = null, bool isSortedList = false, bool withCustomImage = false) where T : class, IListObject
    {
        var queryDefinitionSelectionHelper = new QueryDefinitionSelectionHelper(ApiClient);

        // The cast succeeds only if the runtime type of the fetched sequence implements
        // IEnumerable<T>. This path sets no grid options, select-from-list flag or parent.
        return new SelectModelsFromSearchableFlyoutViewModel<T>(async () => (IEnumerable<T>) await listItemsProvider(), SelectionsProvider, QueryDefinitionsProvider, queryDefinitionSelectionHelper.QueryExecutor, image, displayToken, isSortedList, withCustomImage);
    }
}
