/*
 * Preloads, ahead of later lookups, the cached lot templates, sites, ingredients and products that
 * lots point to, through the list-object and domain-object caches of the shared business services.
 * The single-lot overload caches only list objects. The list overload first collects distinct ids
 * and then also loads the ingredient and product domain objects. A lot's linked material is cached
 * as an ingredient or a product according to its material type name, and any other type name is
 * passed over.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Business.Helpers.Procision.Lots;

public class CacheInitializerForLot
{
	private readonly IBestmixSharedBusinessServices _sharedBusinessServices;
	/// <summary>
	/// Both cache properties read through the shared services on every access, so they follow
	/// whatever instance those services currently expose.
	/// </summary>
	private IListObjectCache ListObjectCache => _sharedBusinessServices.ListObjectCache;
	private ISharedDomainObjectCache DomainObjectCache => _sharedBusinessServices.DomainObjectCache;

	public CacheInitializerForLot(IBestmixSharedBusinessServices sharedBusinessServices)
	{
		_sharedBusinessServices = sharedBusinessServices;
	}

	/// <summary>
	/// Cachar tillhörande lotttemplate, site, ingredient och product.
	/// </summary>
	public async Task CacheDependencies(Lot lot)
	{
		await ListObjectCache.CacheListObjects<ListLotTemplate>([lot.TemplateId]);

		// A lot without a site skips the site lookup.
		if (lot.SiteId != null) await ListObjectCache.CacheListObjects<ListSite>([lot.SiteId.Value]);

		// Only the ingredient and product type names lead to a cache call, and LinkedMaterialId is
		// read as that type's id.
		if (lot.LinkedMaterialTypeName == BestmixDomainType.Ingredient.Name)
		{
			await ListObjectCache.CacheListObjects<ListIngredient>([lot.LinkedMaterialId]);
		}
		else if (lot.LinkedMaterialTypeName == BestmixDomainType.Product.Name)
		{
			await ListObjectCache.CacheListObjects<ListProduct>([lot.LinkedMaterialId]);
		}
	}

	/// <summary>
	/// Cachar tillhörande serie av lottemplate, site, ingredient och product.
	/// </summary>
	public async Task CacheDependencies(List<Lot> lots)
	{
		// Grouping and then taking keys gives each template id once, so two lots sharing template
		// 3 yield [3].
		var lotTemplateIds = lots.GroupBy(l => l.TemplateId).Select(g => g.Key).ToList();
		await ListObjectCache.CacheListObjects<ListLotTemplate>(lotTemplateIds);

		// The null filter comes first, which is why the null-forgiving Value is reached only for
		// lots that have a site.
		var siteIds = lots.Where(l => l.SiteId != null).GroupBy(l => l.SiteId!.Value).Select(g => g.Key).ToList();
		await ListObjectCache.CacheListObjects<ListSite>(siteIds);

		var lotsGroupedByMaterialType = lots.GroupBy(l => l.LinkedMaterialTypeName).ToList();

		// Ids are flattened from the ingredient group and de-duplicated, so lots linked to
		// ingredients 5, 5 and 7 yield [5, 7].
		var ingredientIds = lotsGroupedByMaterialType.Where(g => g.Key == BestmixDomainType.Ingredient.Name).SelectMany(l => l.ToList().Select(l2 => l2.LinkedMaterialId)).Distinct().ToList();
		await ListObjectCache.CacheListObjects<ListIngredient>(ingredientIds);
		// This domain-object caching happens only in the list overload.
		await DomainObjectCache.Cache<Ingredient>(ingredientIds);

		var productIds = lotsGroupedByMaterialType.Where(g => g.Key == BestmixDomainType.Product.Name).SelectMany(l => l.ToList().Select(l2 => l2.LinkedMaterialId)).Distinct().ToList();
		await ListObjectCache.CacheListObjects<ListProduct>(productIds);
		await DomainObjectCache.Cache<Product>(productIds);
	}
}
