/*
 * After an object is fetched, any object implementing IHasAnalysis gets cleaned. OnAfterGet loads
 * the current nutrient list through the injected API client and passes its ids to
 * DeletedNutrientCleaner, which cleans the analysis in place.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Business.Helpers;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
namespace Bestmix.Frontend.ViewModels.Helpers;

public class BestmixApiClientProcessor : IApiClientProcessor
{
    private readonly INorrorelApiClient _apiClient;

    public BestmixApiClientProcessor(INorrorelApiClient apiClient)
    {
        _apiClient = apiClient;
    }

    public async Task OnAfterGet(IDomainObject domainObject)
    {
        if (domainObject is IHasAnalysis hasAnalysis)
        {
            await ProcessAnalysis(hasAnalysis);
        }
    }

    private async Task ProcessAnalysis(IHasAnalysis hasAnalysis)
    {
        // The full nutrient list is fetched again on every call; nothing is cached here.
        var allNutrients = await _apiClient.GetListObjects<ListNutrient>();
        var nutrientIds = allNutrients.Select(x => x.Id);

        var deletedNutrientCleaner = new DeletedNutrientCleaner(nutrientIds);
        deletedNutrientCleaner.CleanAnalysis(hasAnalysis);
    }
}
