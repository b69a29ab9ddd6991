/*
 * Attaches packaging data to products whose master names a packaging set. It loads the packaging
 * sets, the recipes' price lists, the packaging groups and the materials in batches up front.
 * Price and weight are worked out once per pair of packaging set and price list, and each set's
 * properties are calculated. Then each product gets a snapshot of its set: summary figures, a copy
 * of the packaging lines with historical weights and prices, and the set's property values. The
 * helper fields are filled at the start of each AddPackagingToProducts call.
 */
using Norrorel.Framework.Backend.Interfaces;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Packaging;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Packaging;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Packaging;
using Bestmix.Business.Helpers.UnitConverter;

namespace Bestmix.Business.Helpers;

public class ProductPackagingHelper
{
	private readonly IBackendServices _backendServices;
	private readonly UnitConverter.UnitConverter _unitConverter;
	private readonly UnitConverterPrice _priceConverter;
	private readonly WorkingDataSet _wds;

	/// <summary>
	/// These stay null until AddPackagingToProducts runs, and each call replaces them with new
	/// instances over a fresh shared-services object.
	/// </summary>
	private BestmixSharedBusinessServices _sharedBusinessServices = null!;
	private PackagingCompositionHelper _compositionHelper = null!;
	private PackagingPropertyCalculatorHelper _propertyCalcHelper = null!;

	public ProductPackagingHelper(
		IBackendServices backendServices,
		UnitConverter.UnitConverter unitConverter,
		UnitConverterPrice priceConverter,
		WorkingDataSet wds)
	{
		_backendServices = backendServices;
		_unitConverter = unitConverter;
		_priceConverter = priceConverter;
		_wds = wds;
	}

	public async Task AddPackagingToProducts(IEnumerable<Formula> products)
	{
		_sharedBusinessServices = new BestmixSharedBusinessServices(_backendServices.CreateSharedBusinessServices());
		_compositionHelper = new PackagingCompositionHelper(_sharedBusinessServices, _unitConverter, _priceConverter, _wds);
		_propertyCalcHelper = new PackagingPropertyCalculatorHelper(_sharedBusinessServices);

		// Every element must be a Product or the cast throws. Products without a master or a set
		// id are left untouched and get no PackagingSetInfo.
		var relevantProducts = products
			.Cast<Product>()
			.Where(product => product.ProductMaster?.PackagingSetId != null)
			.ToList();

		if (relevantProducts.Count == 0)
		{
			return;
		}

		// Ids are made distinct so one repository call covers all products; three products sharing
		// set 7 ask for id 7 once.
		var packagingSets = await _backendServices.RepoFactory
			.GetRepository<PackagingSet>()
			.GetByIds(relevantProducts
				.Select(x => x.ProductMaster.PackagingSetId!.Value)
				.Distinct()
				.ToList());

		// Sets that could not be loaded come back as null and are dropped here, so products
		// pointing at them are skipped at the key step and in the final loop.
		var packagingSetsById = packagingSets.Where(set => set != null).ToDictionary(set => set.Id);
		// Products without a recipe or without a price list add no id here and later work with a
		// null price list.
		var materialPriceListIds = relevantProducts
			.Select(x => x.Recipe?.MaterialPriceListId)
			.Where(x => x.HasValue)
			.Select(x => x!.Value)
			.Distinct()
			.ToList();
		var priceLists = await _sharedBusinessServices.DomainObjectCache.Cache<MaterialPriceList>(materialPriceListIds);
		var priceListsById = priceLists.ToDictionary(x => x.Id);
		var relevantPackagingSets = packagingSetsById.Values.Where(set => set != null).ToList();

		if (relevantPackagingSets.Count == 0)
		{
			return;
		}

		// Deleted lines are kept here because FillPackagingMaterials copies every line, so their
		// groups and materials must be loaded too.
		var allPackagingValues = relevantPackagingSets.SelectMany(set => set.Packaging).ToList();
		var packagingGroupIds = allPackagingValues.Where(value => value.IsPackagingGroup).Select(value => value.MaterialId);
		var packagingGroups = await _sharedBusinessServices.DomainObjectCache.Cache<PackagingGroup>(packagingGroupIds);
		var packagingGroupsById = packagingGroups.ToDictionary(group => group.Id);
		// Materials come from direct material lines and from the members of every loaded group, so
		// group contents resolve without further loads.
		var materialIds = allPackagingValues.Where(value => value.IsPackagingMaterial).Select(value => value.MaterialId)
			.Concat(packagingGroupsById.Values.Where(group => group != null).SelectMany(group => group.PackagingMaterialValues)
				.Select(materialValue => materialValue.PackagingMaterialId));
		var materialsById = (await _sharedBusinessServices.DomainObjectCache.Cache<PackagingMaterial>(materialIds))
			.ToDictionary(material => material.Id);

		// One key per product, so duplicates occur; two products with set 7 and price list 3 both
		// yield (7, 3), which is computed twice and stored once.
		var usedKeys = relevantProducts
			.Where(product => packagingSetsById.GetValueOrDefault(product.ProductMaster.PackagingSetId!.Value) != null)
			.Select(GetSummaryKey)
			.ToList();

		var summariesByKey = new Dictionary<PackagingSummaryKey, PackagingSummary>();

		foreach (var key in usedKeys)
		{
			var summary = new PackagingSummary();
			var packagingSet = packagingSetsById[key.PackagingSetId];
			var priceList = GetPriceList(key, priceListsById);
			// Only non-deleted lines count toward price and weight, with groups expanded into
			// their materials.
			var flattenedMaterials = _compositionHelper.GetFlattenedMaterials(
				packagingSet.Packaging.Where(x => !x.IsDeleted).ToList(),
				packagingGroupsById,
				materialsById);

			// Price depends on the price list and weight does not, which is why the key includes
			// the price list id.
			summary = summary with
			{
				Price = _compositionHelper.GetPackagingSetPrice(flattenedMaterials, priceList),
				Weight = _compositionHelper.GetPackagingSetWeight(flattenedMaterials),
			};

			summariesByKey[key] = summary;
		}

		var packagingSetPropertyById = _sharedBusinessServices.ListObjectCache.Get<ListPackagingProperty>();

		// Each set's properties are calculated once here, before the product loop copies the set's
		// property values onto products.
		foreach (var packagingSet in relevantPackagingSets)
		{
			_propertyCalcHelper.CalculatePackagingProperties(
				packagingSet,
				packagingSetPropertyById,
				packagingSet.Packaging.Where(x => !x.IsDeleted).ToList(),
				packagingGroupsById,
				materialsById);
		}

		foreach (var product in relevantProducts)
		{
			var packagingSet = packagingSetsById.GetValueOrDefault(product.ProductMaster.PackagingSetId!.Value);

			if (packagingSet == null)
			{
				continue;
			}

			var key = GetSummaryKey(product);
			var priceList = GetPriceList(key, priceListsById);
			var summary = summariesByKey[key];

			// VisualWeight is written on the shared set object, so products sharing a set
			// recompute the same converted value.
			packagingSet.VisualWeight = _unitConverter.ConvertValueFromBaseToUnit(
				packagingSet.Weight,
				packagingSet.WeightUnitId,
				false);

			// The set's own price and weight come from the summary for this product's key;
			// ProductWeight and ProductPrice come from the composition helper.
			product.PackagingSetInfo = new ProductPackagingSetInfo
			{
				PackagingSetId = packagingSet.Id,
				Description = packagingSet.Description,
				Weight = packagingSet.Weight,
				WeightUnitId = packagingSet.WeightUnitId,
				CurrencyId = _wds.CurrencyId,
				PackagingSetPrice = summary.Price,
				PackagingSetWeight = summary.Weight,
				ProductWeight = _compositionHelper.GetFormulaWeight(packagingSet, product),
				ProductPrice = _compositionHelper.GetFormulaPrice(packagingSet, product),
			};

			FillPackagingMaterials(product, packagingSet, priceList, materialsById, packagingGroupsById);
			FillPackagingSetProperties(product, packagingSet);
		}
	}

	/// <summary>
	/// Rebuilds product.Packaging from every line of the set, deleted ones included. Material lines
	/// get the material's weight and converted price. Group lines expand into one child per member
	/// material. An unknown group leaves an empty child list, and an unknown material gives a null
	/// weight.
	/// </summary>
	private void FillPackagingMaterials(
		Product product,
		PackagingSet packagingSet,
		MaterialPriceList? materialPriceList,
		IReadOnlyDictionary<int, PackagingMaterial> materialsById,
		IReadOnlyDictionary<int, PackagingGroup> groupsById)
	{
		var packagingValues = new PackagingValueCollection();

		foreach (var packagingValue in packagingSet.Packaging)
		{
			var value = new PackagingValue
			{
				MaterialId = packagingValue.MaterialId,
				MaterialTypeName = packagingValue.MaterialTypeName,
				Quantity = packagingValue.Quantity,
			};

			if (packagingValue.IsPackagingMaterial)
			{
				var material = Lookup(materialsById, packagingValue.MaterialId);
				value.HistoricalWeight = material?.Weight;
				value.HistoricalPrice = GetMaterialPrice(materialPriceList, packagingValue.MaterialId);
			}
			else if (packagingValue.IsPackagingGroup)
			{
				var group = Lookup(groupsById, packagingValue.MaterialId);
				value.HistoricalPackagingValues = [];

				if (group != null)
				{
					foreach (var materialValue in group.PackagingMaterialValues)
					{
						var material = Lookup(materialsById, materialValue.PackagingMaterialId);
						value.HistoricalPackagingValues.Add(new PackagingValue
						{
							MaterialId = materialValue.PackagingMaterialId,
							MaterialTypeName = BestmixDomainType.PackagingMaterial.Name,
							Quantity = materialValue.Quantity,
							HistoricalWeight = material?.Weight,
							HistoricalPrice = GetMaterialPrice(materialPriceList, materialValue.PackagingMaterialId),
						});
					}
				}
			}

			packagingValues.Add(value);
		}

		product.Packaging = packagingValues;
	}

	/// <summary>
	/// Copies id and value into new objects, so the product's collection does not share entries
	/// with the set.
	/// </summary>
	private static void FillPackagingSetProperties(Product product, PackagingSet packagingSet)
	{
		var properties = new PackagingSetPropertyValueCollection();

		foreach (var property in packagingSet.PackagingSetPropertyValues)
		{
			properties.Add(new PackagingSetPropertyValue
			{
				PackagingPropertyId = property.PackagingPropertyId,
				Value = property.Value,
			});
		}

		product.PackagingSetPropertyValues = properties;
	}

	/// <summary>
	/// Returns the first entry matching both type name and id. It returns null when there is no
	/// list or no matching entry.
	/// </summary>
	private double? GetMaterialPriceBase(MaterialPriceList? materialPriceList, string materialTypeName, int materialId)
	{
		if (materialPriceList == null)
		{
			return null;
		}

		return materialPriceList.MaterialPriceValues.FirstOrDefault(x => x.MaterialTypeName == materialTypeName && x.MaterialId == materialId)?.Value;
	}

	private double? GetMaterialPrice(MaterialPriceList? materialPriceList, int materialId)
	{
		// The raw base price, possibly null, is passed to the converter together with the list and
		// the working currency.
		var price = GetMaterialPriceBase(materialPriceList, BestmixDomainType.PackagingMaterial.Name, materialId);
		return _priceConverter.ConvertValueFromBaseToUnitSystem(price, materialPriceList, _wds.CurrencyId, false);
	}

	/// <summary>
	/// Products without a price list share the key (set id, null).
	/// </summary>
	private static PackagingSummaryKey GetSummaryKey(Product product)
		=> new(product.ProductMaster.PackagingSetId!.Value, product.Recipe?.MaterialPriceListId);

	private static MaterialPriceList? GetPriceList(
		PackagingSummaryKey key,
		IReadOnlyDictionary<int, MaterialPriceList> priceListsById)
	{
		// Returns null when the product has no price list id or when that id was not among the
		// loaded lists.
		if (!key.MaterialPriceListId.HasValue)
		{
			return null;
		}

		return Lookup(priceListsById, key.MaterialPriceListId.Value);
	}

	/// <summary>
	/// Returns null instead of throwing for ids missing from the loaded data.
	/// </summary>
	private static TValue? Lookup<TValue>(IReadOnlyDictionary<int, TValue> source, int id) where TValue : class
		=> source.TryGetValue(id, out var value) ? value : null;

	/// <summary>
	/// Being a record struct gives value equality, so equal pairs land on the same dictionary
	/// entry.
	/// </summary>
	private readonly record struct PackagingSummaryKey(int PackagingSetId, int? MaterialPriceListId);

	private readonly record struct PackagingSummary(double? Price, double? Weight);
}
