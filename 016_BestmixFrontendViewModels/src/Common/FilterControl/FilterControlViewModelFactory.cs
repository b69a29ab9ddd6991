/*
 * Creates a FilterControlViewModel for a domain type, picks the matching domain helper by the
 * type's name and initializes the view model with it. It returns null when the domain type has no
 * helper, or when the initialized control has neither an enabled add button nor any clause.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Interfaces.FilterControl;
using Bestmix.Frontend.ViewModels.Common.FilterControl.Helpers;
using Norrorel.Framework.Helpers;
namespace Bestmix.Frontend.ViewModels.Common.FilterControl;

public class FilterControlViewModelFactory : IFilterControlViewModelFactory
{
    public async Task<IFilterControlViewModel?> CreateFilterControl(NorrorelDomainType domainType,
        Action onQueryResultChanged, bool updateUserSettings, string? userSettingName, bool restoreFromUserSettings, FilterContext? filterContext = null)
    {
        // C# concatenates a null userSettingName as empty, so such a key name is just the prefix.
        var userSettingsKey =
        NorrorelUserSettingKey.GetOrCreateKey(domainType.UserSettingCategory,
            
            "FilterControl_" + userSettingName);

        var filterControlViewModel = new FilterControlViewModel(domainType, onQueryResultChanged, userSettingsKey, updateUserSettings, restoreFromUserSettings);

        // Some helpers also receive the list object cache, filterContext or both; Ration,
        // ProductMaster, Label, Sample and ProductCommunication do not receive filterContext.
        // PackagingMaterial is matched by a literal name, and any other name yields null.
        IFilterControlHelper? filterControlHelper = domainType.Name switch
        {
            nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe) => new RecipeFilterControlHelper(
                filterControlViewModel, filterControlViewModel.ApiClient.ListObjectCache, filterContext),
            nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Product) => new ProductFilterControlHelper(
                filterControlViewModel, filterControlViewModel.ApiClient.ListObjectCache, filterContext),
            nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration) => new RationFilterControlHelper(
                filterControlViewModel, filterControlViewModel.ApiClient.ListObjectCache),
            nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ingredient) => new IngredientFilterControlHelper(
                filterControlViewModel, filterControlViewModel.ApiClient.ListObjectCache, filterContext),
            nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.ProductMaster) => new ProductMasterFilterControlHelper(
                filterControlViewModel, filterControlViewModel.ApiClient.ListObjectCache),
            nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Label) => new LabelFilterControlHelper(
                filterControlViewModel),
            nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Sample) => new SampleFilterControlHelper(
                filterControlViewModel),
            nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.ProductCommunication) =>
                new ProductCommunicationFilterControlHelper(
                    filterControlViewModel),
            "PackagingMaterial" => new PackagingMaterialFilterControlHelper(
                filterControlViewModel, filterContext),
            _ => null
        };

        if (filterControlHelper == null)
        {
            return null;
        }

        await filterControlViewModel.Initialize(filterControlHelper);

        // After initialization the control is returned only if it has an enabled add button or at
        // least one clause. A disabled button with no clauses returns null.
        var filterItemsContainAddButton = filterControlViewModel.FilterItems.OfType<AddFilterButtonViewModel>().Any(x=>x.AddButtonEnabled);
        
        var filterItemsContainClause = filterControlViewModel.FilterItems.OfType<IFilterControlClauseViewModel>().Any();

        if (!(filterItemsContainAddButton || filterItemsContainClause))
        {
            return null;
        }
        
        return filterControlViewModel;
    }
}
