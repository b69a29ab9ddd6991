/*
 * Prepares the client after a login. It makes sure a data language id is set, clears the API
 * cache, and loads user settings. It then loads application settings and data languages in
 * parallel, and prefetches a fixed set of list-object types in parallel. Last, it starts the
 * non-blocking login tasks. Each step in InitializeUserContextAfterLogin is awaited before the
 * next, except the final one.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.ListObjects;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Helpers;

public class LoginViewModelHelper
{
    private readonly INorrorelClientContext _clientContext;

    private readonly INorrorelApiClient _apiClient;

    private readonly IUserSettingsService _userSettingsService;

    private readonly NonBlockingLoginTasks _nonBlockingLoginTasks;

    public LoginViewModelHelper(INorrorelClientContext clientContext, INorrorelApiClient apiClient, IUserSettingsService userSettingsService)
    {
        _clientContext = clientContext;
        _apiClient = apiClient;
        _userSettingsService = userSettingsService;
        // Reads the static ApplicationServices, so that must be non-null before either constructor
        // runs.
        _nonBlockingLoginTasks = new NonBlockingLoginTasks(apiClient, clientContext, ViewModelBase.ApplicationServices.QueuedBackendClient);
    }

    public LoginViewModelHelper(ViewModelBase vmb) : this(vmb.ClientContext, vmb.ApiClient, vmb.UserSettingsService)
    {

    }

    public async Task InitializeUserContextAfterLogin(bool clearOwnLocks = true)
    {
        // Zero counts as "not set" and is replaced with language id 1.
        if (_clientContext.CurrentDataLanguageId == 0)
        {
            _clientContext.CurrentDataLanguageId = 1;
        }

        // Cleared before any of the loads below, so they all run against an empty cache.
        _apiClient.InvalidateAllCache();
        await _userSettingsService.LoadUserSettings.Invoke();
        await SetApplicationSettingsAndLanguageOnClientContext();
        await PrefetchListObjects();
        // Called last and not awaited; clearOwnLocks is passed straight through.
        _nonBlockingLoginTasks.Execute(clearOwnLocks);
    }

    public Task SetApplicationSettingsAndLanguageOnClientContext()
    {
        // The two local loads run concurrently and write different properties of the client
        // context, so neither overwrites the other.
        return Task.WhenAll(LoadApplicationSettingsTask(), LoadDataLanguagesTask());

        async Task LoadApplicationSettingsTask()
        {
            var appSettings = await Task.Run(() =>
                    _apiClient.GetListObjects<ListApplicationSetting>(filter: null));
            // Settings with a null Key are dropped because dictionary keys cannot be null. Two
            // settings with the same key would make ToDictionary throw ArgumentException.
            _clientContext.ApplicationSettings = appSettings.Where(x => x.Key != null).ToDictionary(x => x.Key, x => x as IApplicationSetting);
        }

        async Task LoadDataLanguagesTask()
        {
            _clientContext.AvailableDataLanguages =
                    await Task.Run(() =>
                        _apiClient.GetListObjects<ListDataLanguage>(filter: null));
        }
    }

    public async Task PrefetchListObjects()
    {
        // The tracker is disposed when the method ends, so the request it records spans all the
        // fetches.
        using var tracker = Norrorel.Framework.Tracking.NorrorelTracker.StartRequest("LoginViewModelHelper.PrefetchListObjects");

        // Starts one Task.Run per listed type and awaits them all together; the fetched lists are
        // not kept here. If any fetch fails, the combined task faults only after every fetch has
        // finished.
        await Task.WhenAll(new[] {
            typeof(ListUser),
            typeof(ListCustomer),
            typeof(ListSite),
            typeof(ListAnimalType),
            typeof(ListUnit),
            typeof(ListUnitSystem),
            typeof(ListDataLanguage),
            typeof(ListFolder),
            typeof(ListParameter),
            typeof(ListProductMaster),
            typeof(Domain.ListObjects.Formulas.ListRecipe),
            typeof(Domain.ListObjects.Formulas.ListRecipeTemplate),
            typeof(Domain.ListObjects.Formulas.ListRation),
            typeof(Domain.ListObjects.Formulas.ListRationTemplate),
            typeof(ListDimension),
            typeof(ListNutrient),
            typeof(ListIngredient),
            typeof(ListNutrientSelectionTable),
            typeof(ListConfiguration),
            typeof(ListIngredientPricelist),
            typeof(ListParametrics),
            typeof(ListLibrary),
            typeof(ListEquation),
            typeof(ListStatus),
        }.Select(type => Task.Run(() => _apiClient.GetListObjects(type))).ToArray());
    }
}
