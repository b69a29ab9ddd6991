/*
 * Sets two filtering flags, IsAssignedToSelectedSite and IsAvailableForSelectedSite, on the
 * ListIngredient objects returned by the API client for the currently selected site. The public
 * overloads resolve a site id, from a WorkingDataSet built on the view model's client context or
 * given directly, and then run the assignment pass and the availability pass in turn. A site id of
 * -2 sets both flags to true for every ingredient; any other id takes id lists from server
 * functions. Two further public methods reapply the flags after a site or its production
 * properties change. They do so only when the change concerns the site held in the
 * application-wide client context.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Frontend;

namespace Bestmix.Frontend.ViewModels.Helpers;

public static class IngredientSiteAvailabilityHelper
{
    public static Task SetIngredientFlagsForFiltering(ViewModelBase viewModelBase) =>
        SetIngredientFlagsForFiltering(new WorkingDataSet(viewModelBase.ClientContext), viewModelBase);

    public static Task SetIngredientFlagsForFiltering(WorkingDataSet workingDataSet, ViewModelBase viewModelBase) =>
        SetIngredientFlagsForFiltering(workingDataSet.SiteId, viewModelBase);

    /// <summary>
    /// The two passes run one after the other, and each fetches the ingredient list on its own.
    /// </summary>
    public static async Task SetIngredientFlagsForFiltering(int selectedSiteId, ViewModelBase viewModelBase)
    {
        await SetIsAssignedToSelectedSiteFlag(selectedSiteId, viewModelBase);
        await SetSiteAvailabilityFlagForFiltering(selectedSiteId, viewModelBase);
    }

    private static async Task SetIsAssignedToSelectedSiteFlag(int selectedSiteId, ViewModelBase viewModelBase)
    {
        var ingredients = await viewModelBase.ApiClient.GetListObjects<ListIngredient>();

        if (selectedSiteId == -2)
        {
            foreach (var ingredient in ingredients)
            {
                ingredient.IsAssignedToSelectedSite = true;
            }
        }
        else
        {
            // The Site passed in is a new, empty instance; the site being asked about is carried
            // only by the integer argument.
            var assignedIngredientsResponse =
                await viewModelBase.ExecuteFunction(ApiFunction.GetIngredientsAssignedToSite,
                    new Site(), new FunctionArgument().WithInt(selectedSiteId));
            
            // The JSON id list goes into a HashSet so that the per-ingredient lookups in the loop
            // are constant time.
            var assignedIngredientsIds = new HashSet<int>(assignedIngredientsResponse.Result.Json.FromJson<List<int>>());
            foreach (var ingredient in ingredients)
            {
                ingredient.IsAssignedToSelectedSite = ShouldBeSetAsAssigned(ingredient, assignedIngredientsIds);
            }
        }
    }

    /// <summary>
    /// This path takes its assigned ids from the Site entity's AssignedIngredients rather than from
    /// the server function. If the updated site is not the one selected in the picker, or the
    /// picker is on -2, the flags are left unchanged.
    /// </summary>
    public static async Task SetIsAssignedToSelectedSiteFlagBasedOnSite(int updatedSiteId)
    {
        var sitePickerSelectedSiteId = new WorkingDataSet(ViewModelBase.ApplicationServices.ClientContext).SiteId;
        if(sitePickerSelectedSiteId == -2)
            return;

        if (updatedSiteId == sitePickerSelectedSiteId)
        {
            // Reloads the site after its update and collects the ingredient ids assigned to it.
            var assignedIngredientsIds = (await NorrorelApplication.CurrentApplication.ApiClient.Get<Site>(updatedSiteId))
                .AssignedIngredients.Select(x => x.IngredientId)
                .ToHashSet();
            
            var ingredients = (await NorrorelApplication.CurrentApplication.ApiClient.GetListObjects<ListIngredient>()).ToList();
            foreach (var ingredient in ingredients)
            {
                ingredient.IsAssignedToSelectedSite = ShouldBeSetAsAssigned(ingredient, assignedIngredientsIds);
            }
        }
    }

    /// <summary>
    /// An ingredient counts as assigned if the site has no assignments at all, if its CustomerId is
    /// not -1, or if its id is in the set. Example: with set {4, 9}, id 9 with CustomerId -1 is
    /// assigned, id 5 with CustomerId -1 is not, and with an empty set every ingredient is
    /// assigned.
    /// </summary>
    private static bool ShouldBeSetAsAssigned(ListIngredient ingredient, IEnumerable<int> assignedIngredients)
    {
        bool isAssignedToSelectedSite = !assignedIngredients.Any();
        bool isCustomerSpecific = ingredient.CustomerId != -1;
        bool isAssigned = assignedIngredients.Contains(ingredient.Id);

        return isCustomerSpecific || isAssignedToSelectedSite || isAssigned;
    }

    private static async Task SetSiteAvailabilityFlagForFiltering(int selectedSiteId, ViewModelBase viewModelBase)
    {
        var ingredients = await viewModelBase.ApiClient.GetListObjects<ListIngredient>();
        
        if (selectedSiteId == -2)
        {
            foreach (var ingredient in ingredients)
            {
                ingredient.IsAvailableForSelectedSite = true;
            }
        }
        else
        {
            var availabilityResponse =
                await viewModelBase.ExecuteFunction(ApiFunction.GetAllIngredientsAvailableForSite,
                    new IngredientProductionProperty(), new FunctionArgument().WithInt(selectedSiteId));
            
            var availableIngredientIds = new HashSet<int>(availabilityResponse.Result.Json.FromJson<List<int>>());
            foreach (var ingredient in ingredients)
            {
                // Ingredients missing from the server's list get false, so this pass overwrites
                // every ingredient's previous value.
                ingredient.IsAvailableForSelectedSite = availableIngredientIds.Contains(ingredient.Id);
            }
            
        }
    }

    /// <summary>
    /// Updates only ingredients that have a production property for the picker's site, copying its
    /// IsAvailable value; all other ingredients keep their current flag. ToDictionary throws if two
    /// list ingredients share an Id.
    /// </summary>
    public static async Task SetSiteAvailabilityFlagBasedOnIngredientProductionProperty(List<ListIngredientProductionProperty> ingredientProductionProperties)
    {
        var sitePickerSelectedSiteId = new WorkingDataSet(ViewModelBase.ApplicationServices.ClientContext).SiteId;
        if(sitePickerSelectedSiteId == -2)
            return;
        
        var productionPropertiesWithSelectedSite = ingredientProductionProperties.Where(x => x.SiteId == sitePickerSelectedSiteId);
        
        var ingredients = (await NorrorelApplication.CurrentApplication.ApiClient.GetListObjects<ListIngredient>())
            .ToDictionary(x => x.Id);

        foreach (var ingredientProductionProperty in productionPropertiesWithSelectedSite)
        {
            // Properties whose ingredient is not in the list are skipped.
            if (ingredients.TryGetValue(ingredientProductionProperty.IngredientId, out var ingredient))
            {
                ingredient.IsAvailableForSelectedSite = ingredientProductionProperty.IsAvailable;
            }
        }
    }
}
