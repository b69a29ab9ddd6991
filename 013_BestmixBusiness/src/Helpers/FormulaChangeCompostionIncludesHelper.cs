/*
 * Swaps product-master materials in formula compositions for their active products.
 * GetProductMasterToActiveProductMap gathers the master ids from the formulas and asks the backend
 * for each master's active product. ReplaceProductMasterWithActiveProduct then rewrites matching
 * entries in a value collection from that map, so the map has to be built first.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Domain;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;

namespace Bestmix.Business.Helpers
{
	public static class FormulaChangeCompostionIncludesHelper
	{
		public static async Task<ConcurrentDictionary<int, int>> GetProductMasterToActiveProductMap(IEnumerable<Formula> formulas, ISharedBusinessServices services)
		{
			// Distinct ids of product-master entries across the compositions of all given
			// formulas.
			var productMasterIds = formulas.SelectMany(r => r.Composition)
				.Where(x => x.IsProductMaster)
				.Select(c => c.Id).Distinct().ToList();

			var productMasterToActiveProductMap = new ConcurrentDictionary<int, int>();
			// With no masters the remote function is not called and an empty map is returned.
			if (productMasterIds.Any())
			{
				var argument = new FunctionArgument().WithIntList(productMasterIds);
				// The function returns JSON holding (master id, active product id) pairs, turned
				// into a dictionary keyed by master id.
				productMasterToActiveProductMap = (await services.ExecuteFunction(ApiFunction.GetActiveProductsIdsByMasterIdsByMasterIds, new Product(), argument))
					.Result
					.Json
					.FromJson<List<(int productMasterId, int activeProductId)>>()
					.ToConcurrentDictionary(key => key.productMasterId, value => value.activeProductId);
			}

			return productMasterToActiveProductMap;
		}


		/// <summary>
		/// Replaces the product master with active product.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="collection">The collection.</param>
		/// <param name="productMasterToActiveProductMap">The product master to active product map.</param>
		public static void ReplaceProductMasterWithActiveProduct<T>(BlobValueCollection<T> collection, ConcurrentDictionary<int, int> productMasterToActiveProductMap)
			where T : BlobValue, IHasMaterialTypedId, IHasSetMaterial, new()
		{
			collection
				.Where(x => DomainTypeHelper.IsProductMaster(x.MaterialTypeName))
				.ForEach(x =>
				{
					// Masters with no mapped active product are left unchanged.
					if (productMasterToActiveProductMap.TryGetValue(x.MaterialTypedId.Id, out var activeProductId))
					{
						// Repoints the entry at the active product as a Product, and sets the
						// active-product flag when the entry type supports it.
						x.SetMaterial(activeProductId, BestmixDomainType.Product.Name);

						if (x is IHasIsActiveProduct hasIsActiveProduct)
						{
							hasIsActiveProduct.IsActiveProduct = true;
						}
					}
				});
		}
	}
}
