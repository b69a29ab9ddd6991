/*
 * Applies entity change notifications to a client-side cached list, choosing a branch by the
 * domain type's name. For products and labels, an added active version evicts the other cached
 * versions of the same item. For ingredients, production properties and sites, it refreshes
 * site-availability flags, mostly through IngredientSiteAvailabilityHelper. A null cachedList
 * makes the product, label and ingredient branches return at once, which leaves the rest of the
 * batch unprocessed.
 */
using Norrorel.Framework.ApiClient;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Business.Helpers;
using Bestmix.Domain.Helpers;

namespace Bestmix.Frontend.ViewModels.Helpers;

public static class BestmixClientListCacheHelper
{
	public static async Task CustomUpdateForNotification(NorrorelDomainType domainType, List<EntityNotification> entityNotifications, INorrorelObservableCollection cachedList)
	{
		switch(domainType.Name)
        {
			case nameof(Product):
                foreach (var entityNotification in entityNotifications)
                {
					if (entityNotification.Action == EntityAction.Add)
					{
                        var product = entityNotification.EntityJson.Unzip().FromJson<ListProduct>();

                        // Only additions whose payload is the active version trigger eviction;
                        // inactive versions leave the cache untouched.
                        if (product.ActiveVersion)
                        {
							if (cachedList == null)
							{
								return; //cache has to be cleared -> then it is relaed.
							}
							//product changed, that is in cache 
							var remmed = cachedList.OfType<ListProduct>().Where(p => p.Code == product.Code && p.SiteId == product.SiteId && p.CustomerId == product.CustomerId && p.Version != product.Version).ToList();
							// Cached entries with the same code, site and customer but another
							// version are marked inactive, then removed. For example, with
							// versions 1 and 2 cached, an added active version 3 removes both.
							remmed.ForEach(x => x.ActiveVersion = false);
							cachedList.RemoveRange(remmed);

                        }
                    }
                }
				break;
			case nameof(Label):
				foreach (var entityNotification in entityNotifications)
				{
					if (entityNotification.Action == EntityAction.Add)
					{
						var label = entityNotification.EntityJson.Unzip().FromJson<ListLabel>();

						if (label.IsActiveProductLabel)
						{
							if (cachedList == null)
							{
								return; //cache has to be cleared -> then it is relaed.
							}
							//label changed, that is in cache 
							var remmed = cachedList.OfType<ListLabel>().Where(p => 
							p.Code == label.Code && 
							p.SiteId == label.SiteId && 
							p.CustomerId == label.CustomerId && 
							p.LabelDefinitionId == label.LabelDefinitionId && 
							p.LanguageId == label.LanguageId && 
							p.Version != label.Version).ToList();

							// Unlike products, a label must also match on label definition and
							// language, and evicted labels are removed without any flag being
							// changed.
							cachedList.RemoveRange(remmed);

						}
					}
				}
				break;
			case nameof(Ingredient):
				{
					//its modiefied or had a new previledge 
					if (cachedList == null)
					{
						return;
					}

					// Built once per batch for lookup by Id; ToDictionary throws if the cache
					// holds two ListIngredient entries with the same Id.
					Dictionary<int, ListIngredient> listIngredientsById = cachedList.OfType<ListIngredient>()
						.ToDictionary(x => x.Id);

					foreach (var entityNotification in entityNotifications)
					{
						if (entityNotification.Action == EntityAction.Add)
						{
							var ingredient = entityNotification.EntityJson.Unzip().FromJson<ListIngredient>();

							if (ingredient != null)
							{
								// Notified ingredients that are not already cached are skipped, so
								// this branch never adds entries.
								if (listIngredientsById.TryGetValue(ingredient.Id, out var listIngredient))
								{
									bool siteAvailabilityDefaultIsAvailable = new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext)?.IngredientsDefaultSiteAvailability ?? false;
									var workingDataSet = new WorkingDataSet(ViewModelBase.ApplicationServices.ClientContext);
									bool isEmptyIngredientGroup = workingDataSet.SiteId == -2;
									// With the default setting off and SiteId 5,
									// IsAvailableForSelectedSite becomes false. With SiteId -2 it
									// becomes true whatever the setting is.
									listIngredient.IsAvailableForSelectedSite = siteAvailabilityDefaultIsAvailable || isEmptyIngredientGroup;
									if (isEmptyIngredientGroup)
									{
										listIngredient.IsAssignedToSelectedSite = true;
									}
									else
									{
										// For any other site the assigned flag is left to the
										// helper, which receives only the site id, not this
										// ingredient.
										await IngredientSiteAvailabilityHelper.SetIsAssignedToSelectedSiteFlagBasedOnSite(workingDataSet.SiteId);
									}
								}
							}
						}
					}
				}
				break;
			case nameof(IngredientProductionProperty):	
				{
					// Notifications are grouped by action and only Update groups are handled; adds
					// and deletes of production properties fall through.
					var groupedNotifications = entityNotifications.GroupBy(x => x.Action);

					foreach (var notificationGroup in groupedNotifications)
					{
						switch (notificationGroup.Key)
						{
							case EntityAction.Update:
								List<ListIngredientProductionProperty> ingredientProductionProperties = new();
								foreach (var notification in notificationGroup)
								{
									var productionProperty = notification.EntityJson.Unzip().FromJson<ListIngredientProductionProperty>();

									ingredientProductionProperties.Add(productionProperty);
								}

								// All updated properties in the group go to the helper in a single
								// call.
								await IngredientSiteAvailabilityHelper.SetSiteAvailabilityFlagBasedOnIngredientProductionProperty(ingredientProductionProperties);
								break;
						}
					}
				}
				break;
			case nameof(Site):
				{
					var groupedNotifications = entityNotifications.GroupBy(x => x.Action);

					foreach (var notificationGroup in groupedNotifications)
					{
						switch (notificationGroup.Key)
						{
							case EntityAction.Update:
								foreach (var notification in notificationGroup)
								{
									var site = notification.EntityJson.Unzip().FromJson<ListSite>();

									// Each updated site triggers its own helper call with that
									// site's id, and the calls are awaited one after another.
									await IngredientSiteAvailabilityHelper.SetIsAssignedToSelectedSiteFlagBasedOnSite(site.Id);
								}
								break;
						}
					}
				}
				break;
		}
	}
}
