/*
 * Decides whether a permission set may read every entity that a query definition's filter group
 * refers to. Each check uses FilterGroupHelper to flatten the filter group into the clauses of one
 * filter type, gathers the ids those clauses name, loads the matching list objects through the
 * shared list object cache, and asks the permission set for Read access to all of them. The two
 * public entry points chain these checks, run each one only while every earlier one has passed,
 * and return the combined result. The recipe, product master and ration checks first load the
 * sites, customers and animal types those objects reference into the same cache, then ask for
 * permission.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient;
using Bestmix.Domain.Dtos.QueryDefinitions.Product;
using Bestmix.Domain.Dtos.QueryDefinitions.Product.Composition;
using Bestmix.Domain.Dtos.QueryDefinitions.Ration;
using Bestmix.Domain.Dtos.QueryDefinitions.Recipe;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Analysis;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Business.Validators.QueryDefinitions.Helpers;

/// <summary>
/// Holds no state beyond the two injected collaborators. Every check fills and reads the same list
/// object cache, so one instance works against one cache and one permission set.
/// </summary>
public class QueryDefinitionRightsHelper
{
	/// <summary>
	/// Filled by GetListObjects before each read. It is also handed to the folder security filter.
	/// </summary>
	private readonly IListObjectCache _listObjectCache;
	/// <summary>
	/// Source of every Read-permission answer in this class.
	/// </summary>
	private readonly PermissionSet _permissions;

	public QueryDefinitionRightsHelper(IListObjectCache listObjectCache, PermissionSet permissions)
	{
		_listObjectCache = listObjectCache;
		_permissions = permissions;
	}

	/// <summary>
	/// Returns true for a null group. Otherwise it runs the checks below in a fixed order, each
	/// guarded by hasAccess. The first denial leaves hasAccess false and skips every later check
	/// along with its cache loads. Only the first folder check uses domainTypeToFilterOn.
	/// </summary>
	public async Task<bool> ValidateSelectedItemsRights(IFilterGroup? filterGroup, NorrorelDomainType domainTypeToFilterOn)
	{
		if (filterGroup is null)
		{
			return true;
		}

		// Flattened once and reused by the seven foreign key checks. The later checks flatten the
		// group again for their own clause types.
		List<ForeignKeyFilter> foreignKeyFilters = FilterGroupHelper.GetFlattenedListOfFilterClauses<ForeignKeyFilter>(filterGroup);

		// Example: a Folder filter with folder ids 4 and 9 passes only if the permission set lets
		// both folders through for the given domain type.
		bool hasAccess = await HasPermissionsForFoldersInsideForeignKeyFilters(foreignKeyFilters, QueryProperty.Folder.Name, domainTypeToFilterOn);
		if (hasAccess)
		{
			// RecipeFolder filters are checked like Folder filters, but always against the Recipe
			// domain type, whatever type is being filtered.
			hasAccess = await HasPermissionsForFoldersInsideForeignKeyFilters(foreignKeyFilters, QueryProperty.RecipeFolder.Name, BestmixDomainType.Recipe);
		}

		if (hasAccess)
		{
			hasAccess = await HasPermissionsForCustomersInsideForeignKeyFilters(foreignKeyFilters, QueryProperty.Customer.Name);
		}

		if (hasAccess)
		{
			hasAccess = await HasPermissionsForSitesInsideForeignKeyFilters(foreignKeyFilters, QueryProperty.Site.Name);
		}

		if (hasAccess)
		{
			hasAccess = await HasPermissionsForAnimalTypesInsideForeignKeyFilters(foreignKeyFilters, QueryProperty.AnimalType.Name);
		}

		if (hasAccess)
		{
			hasAccess = await HasPermissionsForCompendiumRulesInsideForeignKeyFilters(foreignKeyFilters, QueryProperty.CompendiumRule.Name);
		}

		if (hasAccess)
		{
			hasAccess = await HasPermissionsForStatusesInsideForeignKeyFilters(foreignKeyFilters, QueryProperty.Status.Name);
		}

		// Ingredient analysis
		if (hasAccess)
		{
			hasAccess = await HasPermissionsForAllEntitiesInsideIngredientAnalysisFilters(filterGroup);
		}

		// Formula analysis
		if (hasAccess)
		{
			hasAccess = await HasPermissionsForAllEntitiesInsideFormulaAnalysisFilters(filterGroup);
		}

		// Ingredient formula filters
		if (hasAccess)
		{
			hasAccess = await HasPermissionsForAllFormulasInsideIngredientFormulaFilters(filterGroup);
		}

		// ingredient availability filters
		if (hasAccess)
		{
			hasAccess = await HasPermissionsForAllSitesInsideIngredientAvailabilityFilters(filterGroup);
		}

		// composition value filters
		if (hasAccess)
		{
			hasAccess = await HasPermissionsForMaterialsInsideProductCompositionValueFilters(filterGroup);
		}

		if (hasAccess)
		{
			hasAccess = await HasPermissionsForMaterialsInsideRationCompositionValueFilters(filterGroup);
		}

		if (hasAccess)
		{
			hasAccess = await HasPermissionsForMaterialsInsideProductConsolidatedCompositionValueFilters(filterGroup);
		}

		// Parameter filters
		if (hasAccess)
		{
			hasAccess = await HasPermissionsForAllParametersFromParametersFilters(filterGroup);
		}

		// Library filters
		if (hasAccess)
		{
			hasAccess = await HasPermissionsForLibraryFilters(filterGroup);
		}

		// Ghs library filters
		if (hasAccess)
		{
			hasAccess = await HasPermissionsForGhsLibraryFilters(filterGroup);
		}

		if (hasAccess)
		{
			// Selection filters check every selection id the group uses.
			hasAccess = await HasPermissionsForSelections(filterGroup);
		}

		// Recipe compositon
		if (hasAccess)
		{
			hasAccess = await HasPermissionsForMaterialsInsideRecipeCompositionFilters(filterGroup);
		}

		if (hasAccess)
		{
			hasAccess = await HasPermissionsForDeclarationSetFilters(filterGroup);
		}

		// Composition allergen value filters
		if (hasAccess)
		{
			hasAccess = await HasPermissionsForIngredientAllergenValueFilters(filterGroup);
		}

		if (hasAccess)
		{
			hasAccess = await HasPermissionsForClaimValueFilters(filterGroup);
		}

		if (hasAccess)
		{
			hasAccess = await HasPermissionsForFormulaAllergenValueFilters(filterGroup);
		}

		// User filters
		if (hasAccess)
		{
			hasAccess = await HasPermissionsForUsers(filterGroup);
		}

		// Query definition filters
		if (hasAccess)
		{
			// Runs last. A subquery filter requires Read only on the referenced query definition
			// itself; this check does not walk into that definition's filters.
			hasAccess = await HasPermissionsForSubqueries(filterGroup);
		}

		// True only if every check ran and passed.
		return hasAccess;
	}

	/// <summary>
	/// A shorter chain for ingredient queries, with the same short-circuit. It checks folders for
	/// the given domain type, then customers, ingredient analysis, ingredient availability and
	/// selections, in that order. A null group returns true here as well.
	/// </summary>
	public async Task<bool> ValidateSelectedIngredientsRights(IFilterGroup filterGroup, NorrorelDomainType domainTypeToFilterOn)
	{
		if (filterGroup is null)
		{
			return true;
		}

		List<ForeignKeyFilter> foreignKeyFilters = FilterGroupHelper.GetFlattenedListOfFilterClauses<ForeignKeyFilter>(filterGroup);

		bool hasAccess = await HasPermissionsForFoldersInsideForeignKeyFilters(foreignKeyFilters, QueryProperty.Folder.Name, domainTypeToFilterOn);

		if (hasAccess)
		{
			hasAccess = await HasPermissionsForCustomersInsideForeignKeyFilters(foreignKeyFilters, QueryProperty.Customer.Name);
		}

		if (hasAccess)
		{
			hasAccess = await HasPermissionsForAllEntitiesInsideIngredientAnalysisFilters(filterGroup);
		}

		if (hasAccess)
		{
			hasAccess = await HasPermissionsForAllSitesInsideIngredientAvailabilityFilters(filterGroup);
		}

		if (hasAccess)
		{
			hasAccess = await HasPermissionsForSelections(filterGroup);
		}

		return hasAccess;
	}

	/// <summary>
	/// Collects the distinct ids from the Value lists of the ForeignKeyFilter clauses whose
	/// PropertyName matches. It loads those folders and lets the permission set filter them for
	/// Read on domainTypeToFilterOn. Access holds when the filter dropped none of the loaded
	/// folders. Example: ids 3, 3 and 8 become 3 and 8; if two folders load and only folder 8
	/// survives the filter, the counts 2 and 1 differ and the result is false.
	/// </summary>
	private async Task<bool> HasPermissionsForFoldersInsideForeignKeyFilters(List<ForeignKeyFilter> foreignKeyFilters, string folderFilterPropertyName, NorrorelDomainType domainTypeToFilterOn)
	{
		IEnumerable<int> folderIds = foreignKeyFilters
			.Where(x => x.PropertyName == folderFilterPropertyName)
			.SelectMany(x => x.Value)
			.Distinct();
		IList<ListFolder> foldersUsedInQueryDefinition = await GetListObjects<ListFolder>(folderIds);
		List<ListFolder> foldersUserHasAccessTo = _permissions.FilterFoldersForGivenDomainTypeFolderSecurityProperty<ListFolder>(foldersUsedInQueryDefinition, domainTypeToFilterOn, EntityPermission.Read, _listObjectCache);
		return foldersUsedInQueryDefinition.Count == foldersUserHasAccessTo.Count;
	}

	/// <summary>
	/// The customer, site, animal type, compendium rule and status checks differ only in the list
	/// object type they hand to the generic check below.
	/// </summary>
	private async Task<bool> HasPermissionsForCustomersInsideForeignKeyFilters(List<ForeignKeyFilter> foreignKeyFilters, string customerFilterPropertyName)
	{
		return await HasPermissionsForEntityInsideForeignKeyFilters<ListCustomer>(foreignKeyFilters, customerFilterPropertyName);
	}

	private async Task<bool> HasPermissionsForSitesInsideForeignKeyFilters(List<ForeignKeyFilter> foreignKeyFilters, string siteFilterPropertyName)
	{
		return await HasPermissionsForEntityInsideForeignKeyFilters<ListSite>(foreignKeyFilters, siteFilterPropertyName);
	}

	private async Task<bool> HasPermissionsForAnimalTypesInsideForeignKeyFilters(List<ForeignKeyFilter> foreignKeyFilters, string animalTypeFilterPropertyName)
	{
		return await HasPermissionsForEntityInsideForeignKeyFilters<ListAnimalType>(foreignKeyFilters, animalTypeFilterPropertyName);
	}

	private async Task<bool> HasPermissionsForCompendiumRulesInsideForeignKeyFilters(List<ForeignKeyFilter> foreignKeyFilters, string compendiumRuleFilterPropertyName)
	{
		return await HasPermissionsForEntityInsideForeignKeyFilters<ListCompendiumRule>(foreignKeyFilters, compendiumRuleFilterPropertyName);
	}

	private async Task<bool> HasPermissionsForStatusesInsideForeignKeyFilters(List<ForeignKeyFilter> foreignKeyFilters, string statusFilterPropertyName)
	{
		return await HasPermissionsForEntityInsideForeignKeyFilters<ListStatus>(foreignKeyFilters, statusFilterPropertyName);
	}

	/// <summary>
	/// Gathers ids the same way as the folder check. Instead of filtering by folder security, it
	/// asks for Read data permission on every loaded entity.
	/// </summary>
	private async Task<bool> HasPermissionsForEntityInsideForeignKeyFilters<TEntityListObject>(List<ForeignKeyFilter> foreignKeyFilters, string entityFilterPropertyName) where TEntityListObject : class, IListObject
	{
		IEnumerable<int> ids = foreignKeyFilters
			.Where(foreignKeyFilter => foreignKeyFilter.PropertyName == entityFilterPropertyName)
			.SelectMany(x => x.Value)
			.Distinct();
		IList<TEntityListObject> entities = await GetListObjects<TEntityListObject>(ids);
		return _permissions.HasDataPermissionForAll(entities, EntityPermission.Read, false);
	}

	/// <summary>
	/// Materialises the ids once, so a deferred LINQ query passed in is enumerated a single time
	/// and the same list feeds both cache calls. An empty id list returns a new empty list without
	/// touching the cache. Otherwise Get runs only after CacheListObjects for the same ids has been
	/// awaited.
	/// </summary>
	private async Task<IList<T>> GetListObjects<T>(IEnumerable<int> ids) where T : class, IListObject
	{
		List<int> idsList = ids.ToList();

		if (!idsList.Any())
		{
			return new List<T>();
		}

		await _listObjectCache.CacheListObjects<T>(idsList);

		return _listObjectCache.Get<T>(idsList);
	}

	/// <summary>
	/// Loads and returns every list object of type T, with no id filter. The product version check
	/// uses it, because matching a version needs more than an id.
	/// </summary>
	private async Task<IList<T>> GetListObjects<T>() where T : class, IListObject
	{
		await _listObjectCache.CacheListObjects<T>();
		return _listObjectCache.Get<T>().ToList();
	}

	/// <summary>
	/// Checks three id sets from ingredient analysis clauses: nutrient ids from every clause's
	/// nutrient conditions, site ids only from SiteAnalysis clauses that carry a SiteId, and
	/// customer ids only from CustomerAnalysis clauses that carry a CustomerId. All three loads run
	/// before the flags are combined, so a denied nutrient does not skip the site and customer
	/// loads.
	/// </summary>
	private async Task<bool> HasPermissionsForAllEntitiesInsideIngredientAnalysisFilters(IFilterGroup filterGroup)
	{
		List<IngredientAnalysisFilter> ingredientAnalysisFilters = FilterGroupHelper.GetFlattenedListOfFilterClauses<IngredientAnalysisFilter>(filterGroup);
		// SelectMany flattens the nutrient conditions of all clauses, so after Distinct a nutrient
		// used in two clauses is checked once.
		IEnumerable<int> nutrientIds = ingredientAnalysisFilters.SelectMany(x => x.Value.NutrientConditions.Select(n => n.NutrientId)).Distinct();
		IList<ListNutrient> nutrients = await GetListObjects<ListNutrient>(nutrientIds);
		bool hasAccessToAllNutrients = _permissions.HasDataPermissionForAll(nutrients, EntityPermission.Read);

		IEnumerable<int> siteIds = ingredientAnalysisFilters.Where(x => x.PropertyName == QueryProperty.SiteAnalysis.Name && x.SiteId.HasValue).Select(x => x.SiteId!.Value).Distinct();
		IList<ListSite> sites = await GetListObjects<ListSite>(siteIds);
		bool hasAccessToAllSites = _permissions.HasDataPermissionForAll(sites, EntityPermission.Read);

		IEnumerable<int> customerIds = ingredientAnalysisFilters.Where(x => x.PropertyName == QueryProperty.CustomerAnalysis.Name && x.CustomerId.HasValue).Select(x => x.CustomerId!.Value).Distinct();
		IList<ListCustomer> customers = await GetListObjects<ListCustomer>(customerIds);
		bool hasAccessToAllCustomers = _permissions.HasDataPermissionForAll(customers, EntityPermission.Read);

		return hasAccessToAllNutrients && hasAccessToAllSites && hasAccessToAllCustomers;
	}

	/// <summary>
	/// Considers only clauses whose IngredientFormulaQueryTypeName is EntityIds; clauses that
	/// select formulas another way add no ids here. The FormulaIds of the remaining clauses are
	/// split by FormulaDomainTypeName into recipes, active products and rations, and all three
	/// groups must pass.
	/// </summary>
	private async Task<bool> HasPermissionsForAllFormulasInsideIngredientFormulaFilters(IFilterGroup filterGroup)
	{
		List<IngredientFormulaFilter> ingredientFormulaFilters = FilterGroupHelper.GetFlattenedListOfFilterClauses<IngredientFormulaFilter>(filterGroup);
		List<IngredientFormulaFilter> ingredientFormulaFiltersWithSelectedFormulaIds = ingredientFormulaFilters.Where(x => x.IngredientFormulaQueryTypeName == EntitiesSelectedQueryType.EntityIds.Name).ToList();

		IEnumerable<int> recipeIds = ingredientFormulaFiltersWithSelectedFormulaIds
			.Where(x => x.FormulaDomainTypeName == QueryProperty.Recipe.Name)
			.SelectMany(x => x.FormulaIds)
			.Distinct();
		IList<ListRecipe> recipes = await GetListObjects<ListRecipe>(recipeIds);
		// The referenced sites, customers and animal types are cached before the recipe permission
		// check. Product masters and rations below follow the same order.
		await CacheSecurityPropertiesForRecipes(recipes);
		bool hasAccessToAllRecipes = _permissions.HasDataPermissionForAll(recipes, EntityPermission.Read);

		IEnumerable<int> productIds = ingredientFormulaFiltersWithSelectedFormulaIds
			.Where(x => x.FormulaDomainTypeName == QueryProperty.ActiveProduct.Name)
			.SelectMany(x => x.FormulaIds)
			.Distinct();
		// Active products are looked up by their product master ids, as ListProductMaster.
		IList<ListProductMaster> productMasters = await GetListObjects<ListProductMaster>(productIds);
		await CacheSecurityPropertiesForProductMasters(productMasters);
		bool hasAccessToAllProductMasters = _permissions.HasDataPermissionForAll(productMasters, EntityPermission.Read);

		IEnumerable<int> rationIds = ingredientFormulaFiltersWithSelectedFormulaIds
			.Where(x => x.FormulaDomainTypeName == QueryProperty.Ration.Name)
			.SelectMany(x => x.FormulaIds)
			.Distinct();
		IList<ListRation> rations = await GetListObjects<ListRation>(rationIds);
		await CacheSecurityPropertiesForRations(rations);
		bool hasAccessToAllRations = _permissions.HasDataPermissionForAll(rations, EntityPermission.Read);

		return hasAccessToAllRecipes && hasAccessToAllProductMasters && hasAccessToAllRations;
	}

	/// <summary>
	/// Collects site ids from every availability clause's Value.SiteIds. Access needs two things:
	/// Read data permission on each site, and a pass from the domain type security check for
	/// IngredientProductionProperty keyed on SiteId.
	/// </summary>
	private async Task<bool> HasPermissionsForAllSitesInsideIngredientAvailabilityFilters(IFilterGroup filterGroup)
	{
		IEnumerable<int> siteIds = FilterGroupHelper.GetFlattenedListOfFilterClauses<IngredientAvailabilityFilter>(filterGroup)
			.SelectMany(x => x.Value.SiteIds)
			.Distinct();
		IList<ListSite> sites = await GetListObjects<ListSite>(siteIds);
		bool hasAccessToAllSites = _permissions.HasDataPermissionForAll(sites, EntityPermission.Read);
		bool hasAccessToAllSitePermissions = _permissions.CheckForGivenDomainTypeSecurityProperty<ListSite>(sites, BestmixDomainType.IngredientProductionProperty, "SiteId", EntityPermission.Read, null);
		return hasAccessToAllSites && hasAccessToAllSitePermissions;
	}

	/// <summary>
	/// Checks only the nutrient ids from each clause's nutrient conditions; formula analysis
	/// clauses get no site or customer check here.
	/// </summary>
	private async Task<bool> HasPermissionsForAllEntitiesInsideFormulaAnalysisFilters(IFilterGroup filterGroup)
	{
		IEnumerable<int> formulaIds = FilterGroupHelper.GetFlattenedListOfFilterClauses<FormulaAnalysisFilter>(filterGroup)
			.SelectMany(formulaAnalysisFilter => formulaAnalysisFilter.Value.NutrientConditions.Select(n => n.NutrientId))
			.Distinct();
		IList<ListNutrient> nutrients = await GetListObjects<ListNutrient>(formulaIds);
		return _permissions.HasDataPermissionForAll(nutrients, EntityPermission.Read);
	}

	/// <summary>
	/// Splits product composition clauses that carry a MaterialId by MaterialTypeName. Ingredient
	/// ids are checked as ListIngredient. Product ids are checked as ListProductMaster after their
	/// related sites, animal types and customers are cached, and are then checked again per
	/// version.
	/// </summary>
	private async Task<bool> HasPermissionsForMaterialsInsideProductCompositionValueFilters(IFilterGroup filterGroup)
	{
		List<ProductCompositionValueFilter> productCompositionValueFilters = FilterGroupHelper.GetFlattenedListOfFilterClauses<ProductCompositionValueFilter>(filterGroup);

		IEnumerable<int> ids = productCompositionValueFilters
			.Where(x => x.MaterialTypeName == QueryProperty.Ingredient.Name && x.MaterialId.HasValue)
			.Select(x => x.MaterialId!.Value)
			.Distinct();
		IList<ListIngredient> ingredients = await GetListObjects<ListIngredient>(ids);
		bool hasIngredientPermissions = _permissions.HasDataPermissionForAll(ingredients, EntityPermission.Read);

		IEnumerable<int> productIds = productCompositionValueFilters
			.Where(x => x.MaterialTypeName == QueryProperty.Product.Name && x.MaterialId.HasValue)
			.Select(x => x.MaterialId!.Value)
			.Distinct();
		IList<ListProductMaster> productMasters = await GetListObjects<ListProductMaster>(productIds);
		await CacheSecurityPropertiesForProductMasters(productMasters);
		bool hasActiveProductPermissions = _permissions.HasDataPermissionForAll(productMasters, EntityPermission.Read);

		// Loads every ListProduct, because versions are matched in memory against ProductMasterId
		// and Version.
		IList<ListProduct> products = await GetListObjects<ListProduct>();
		// Groups the Product clauses by master id into a map of requested versions, then requires
		// Read on every ListProduct that matches that master and one of those versions. Example:
		// clauses (master 7, version 1) and (master 7, version 2) give 7 → [1, 2], so the products
		// of master 7 with version 1 or 2 are checked. With no Product clauses, All sees no
		// entries and returns true.
		bool versionExists = productCompositionValueFilters
			.Where(x => x.MaterialTypeName == QueryProperty.Product.Name && x.MaterialId.HasValue)
			.GroupBy(x => x.MaterialId)
			.ToDictionary(x => x.Key, x => x.Select(y => y.Version).ToList())
			.All(productVersions =>
			{
				IEnumerable<ListProduct> productsUsedInQueryDefinition = products.Where(x =>
					  x.ProductMasterId == productVersions.Key &&
					  productVersions.Value.Contains(x.Version));

				return _permissions.HasDataPermissionForAll(productsUsedInQueryDefinition, EntityPermission.Read);
			});

		return hasIngredientPermissions && hasActiveProductPermissions && versionExists;
	}

	/// <summary>
	/// A ration composition clause may name a Recipe, an Ingredient or a ProductMaster by
	/// MaterialId. Each kind is loaded as its own list object type, and all three must pass.
	/// </summary>
	private async Task<bool> HasPermissionsForMaterialsInsideRationCompositionValueFilters(IFilterGroup filterGroup)
	{
		List<RationCompositionValueFilter> rationCompositionValueFilters = FilterGroupHelper.GetFlattenedListOfFilterClauses<RationCompositionValueFilter>(filterGroup);

		IEnumerable<int> recipeIds = rationCompositionValueFilters
			.Where(x => x.MaterialTypeName == QueryProperty.Recipe.Name && x.MaterialId.HasValue)
			.Select(x => x.MaterialId!.Value)
			.Distinct();
		IList<ListRecipe> recipes = await GetListObjects<ListRecipe>(recipeIds);
		await CacheSecurityPropertiesForRecipes(recipes);
		bool hasRecipePermissions = _permissions.HasDataPermissionForAll(recipes, EntityPermission.Read);

		IEnumerable<int> ingredientIds = rationCompositionValueFilters
			.Where(x => x.MaterialTypeName == QueryProperty.Ingredient.Name && x.MaterialId.HasValue)
			.Select(x => x.MaterialId!.Value)
			.Distinct();
		IList<ListIngredient> ingredients = await GetListObjects<ListIngredient>(ingredientIds);
		bool hasIngredientPermissions = _permissions.HasDataPermissionForAll(ingredients, EntityPermission.Read);

		// The ProductMaster material type is looked up as ListProductMaster.
		IEnumerable<int> ingredientsMasterIds = rationCompositionValueFilters
			.Where(x => x.MaterialTypeName == QueryProperty.ProductMaster.Name && x.MaterialId.HasValue)
			.Select(x => x.MaterialId!.Value)
			.Distinct();
		IList<ListProductMaster> ingredientsMaster = await GetListObjects<ListProductMaster>(ingredientsMasterIds);
		await CacheSecurityPropertiesForProductMasters(ingredientsMaster);
		bool hasIngredientMasterPermissions = _permissions.HasDataPermissionForAll(ingredientsMaster, EntityPermission.Read);

		return hasRecipePermissions && hasIngredientPermissions && hasIngredientMasterPermissions;
	}

	/// <summary>
	/// Consolidated composition clauses carry no material type, so every MaterialId is checked as
	/// an ingredient.
	/// </summary>
	private async Task<bool> HasPermissionsForMaterialsInsideProductConsolidatedCompositionValueFilters(IFilterGroup filterGroup)
	{
		IEnumerable<int> materialIds = FilterGroupHelper.GetFlattenedListOfFilterClauses<ProductConsolidatedCompositionValueFilter>(filterGroup)
			.Where(x => x.MaterialId.HasValue)
			.Select(x => x.MaterialId!.Value)
			.Distinct();
		IList<ListIngredient> ingredients = await GetListObjects<ListIngredient>(materialIds);
		return _permissions.HasDataPermissionForAll(ingredients, EntityPermission.Read);
	}

	/// <summary>
	/// Gathers ParameterId from six parameter filter kinds: text, multi-language text, numeric,
	/// price, boolean and field list. It drops nulls and duplicates, then requires Read on each
	/// ListParameter.
	/// </summary>
	private async Task<bool> HasPermissionsForAllParametersFromParametersFilters(IFilterGroup filterGroup)
	{
		IEnumerable<int?> parameterFilterIds = FilterGroupHelper.GetFlattenedListOfFilterClauses<FormulaParametersTextFilter>(filterGroup)
			.Select(x => x.ParameterId);
		IEnumerable<int?> parameterMultiLanguageFilterIds = FilterGroupHelper.GetFlattenedListOfFilterClauses<FormulaParametersMultiLanguageTextFilter>(filterGroup)
			.Select(x => x.ParameterId);
		IEnumerable<int?> parameterNumericFilterIds = FilterGroupHelper.GetFlattenedListOfFilterClauses<FormulaParametersNumericFilter>(filterGroup)
			.Select(x => x.ParameterId);
		IEnumerable<int?> parameterPriceFilterIds = FilterGroupHelper.GetFlattenedListOfFilterClauses<FormulaParametersPriceFilter>(filterGroup)
			.Select(x => x.ParameterId);
		IEnumerable<int?> parameterBooleanFilterIds = FilterGroupHelper.GetFlattenedListOfFilterClauses<FormulaParametersBooleanFilter>(filterGroup)
			.Select(x => x.ParameterId);
		IEnumerable<int?> parameterEnumFilterIds = FilterGroupHelper.GetFlattenedListOfFilterClauses<ParametersFieldListFilter>(filterGroup)
			.Select(x => x.ParameterId);

		List<int> ids = parameterFilterIds
			.Concat(parameterMultiLanguageFilterIds)
			.Concat(parameterNumericFilterIds)
			.Concat(parameterPriceFilterIds)
			.Concat(parameterBooleanFilterIds)
			.Concat(parameterEnumFilterIds)
			.Where(id => id.HasValue)
			.Select(id => id!.Value)
			.Distinct()
			.ToList();

		IList<ListParameter> parameters = await GetListObjects<ListParameter>(ids);
		return _permissions.HasDataPermissionForAll(parameters, EntityPermission.Read);
	}

	/// <summary>
	/// Uses the single nullable LibraryId of each field list clause and skips clauses without one.
	/// </summary>
	private async Task<bool> HasPermissionsForLibraryFilters(IFilterGroup filterGroup)
	{
		IEnumerable<int> libraryFilterIds = FilterGroupHelper.GetFlattenedListOfFilterClauses<FormulaLibraryFieldListFilter>(filterGroup)
			.Where(x => x.LibraryId.HasValue)
			.Select(x => x.LibraryId!.Value);
		IList<ListLibrary> libraries = await GetListObjects<ListLibrary>(libraryFilterIds);
		return _permissions.HasDataPermissionForAll(libraries, EntityPermission.Read);
	}

	/// <summary>
	/// A GHS clause holds a list of library ids. Clauses with a null list are skipped, and the ids
	/// are checked as ListLibrary, the same type the field list check uses.
	/// </summary>
	private async Task<bool> HasPermissionsForGhsLibraryFilters(IFilterGroup filterGroup)
	{
		IEnumerable<int> libraryFilterIds = FilterGroupHelper.GetFlattenedListOfFilterClauses<FormulaGhsLibraryFilter>(filterGroup)
			.Where(x => x.LibraryIds is not null)
			.SelectMany(x => x.LibraryIds!)
			.Distinct();
		IList<ListLibrary> libraries = await GetListObjects<ListLibrary>(libraryFilterIds);
		return _permissions.HasDataPermissionForAll(libraries, EntityPermission.Read);
	}

	/// <summary>
	/// Selection ids come from every SelectionFilter with a non-null id list.
	/// </summary>
	private async Task<bool> HasPermissionsForSelections(IFilterGroup filterGroup)
	{
		IEnumerable<int> selectionsIds = FilterGroupHelper.GetFlattenedListOfFilterClauses<SelectionFilter>(filterGroup)
			.Where(x => x.SelectionIds is not null)
			.SelectMany(x => x.SelectionIds!)
			.Distinct();
		IList<ListSelection> selections = await GetListObjects<ListSelection>(selectionsIds);
		return _permissions.HasDataPermissionForAll(selections, EntityPermission.Read);
	}

	/// <summary>
	/// Builds (material type name, material ids) pairs from five recipe composition clause kinds.
	/// Constraint, value and usage clauses keep their own MaterialTypeName. Both consolidated kinds
	/// are labelled Ingredient, so their ids are checked as ingredients.
	/// </summary>
	private async Task<bool> HasPermissionsForMaterialsInsideRecipeCompositionFilters(IFilterGroup filterGroup)
	{
		List<(string materialTypeName, List<int> materialIds)> usedCompositionMaterials = FilterGroupHelper.GetFlattenedListOfFilterClauses<RecipeCompositionConstraintFilter>(filterGroup)
			.Select(x => (x.MaterialTypeName, x.MaterialIds)).Concat(FilterGroupHelper.GetFlattenedListOfFilterClauses<RecipeCompositionValueFilter>(filterGroup)
				.Select(x => (x.MaterialTypeName, x.MaterialIds)))
			.Concat(FilterGroupHelper.GetFlattenedListOfFilterClauses<RecipeConsolidatedCompositionValueFilter>(filterGroup)
					.Select(x => (QueryProperty.Ingredient.Name, x.MaterialIds)))
			.Concat(FilterGroupHelper.GetFlattenedListOfFilterClauses<RecipeConsolidatedCompositionConstraintFilter>(filterGroup)
					.Select(x => (QueryProperty.Ingredient.Name, x.MaterialIds)))
			.Concat(FilterGroupHelper.GetFlattenedListOfFilterClauses<RecipeCompositionUsageFilter>(filterGroup)
					.Select(x => (x.MaterialTypeName, x.MaterialIds)))
			.Distinct()
			.ToList();

		return await HasPermissionsForMaterialsInsideRecipeComposition(usedCompositionMaterials);
	}

	/// <summary>
	/// Takes every clause implementing ISubQueryableFilterClause whose QueryType is SubQuery and
	/// whose QueryDefinitionId is set. With no such clause it returns true at once, without calling
	/// the cache or the permission set.
	/// </summary>
	private async Task<bool> HasPermissionsForSubqueries(IFilterGroup filterGroup)
	{
		List<int> subQueryIds = FilterGroupHelper.GetFlattenedListOfFilterClauses<ISubQueryableFilterClause>(filterGroup)
			.Where(f => f.QueryType == EntitiesSelectedQueryType.SubQuery && f.QueryDefinitionId.HasValue)
			.Select(x => x.QueryDefinitionId!.Value)
			.Distinct()
			.ToList();

		if (subQueryIds.Count == 0)
		{
			return true;
		}

		IList<ListQueryDefinition> queryDefinitions = await GetListObjects<ListQueryDefinition>(subQueryIds);
		return _permissions.HasDataPermissionForAll(queryDefinitions, EntityPermission.Read);
	}

	/// <summary>
	/// Picks ids per material type and skips pairs whose id list is null or empty. Recipe ids are
	/// checked as ListRecipe, Ingredient ids as ListIngredient and ProductMaster ids as
	/// ListProductMaster. Recipes and product masters have their related objects cached before
	/// their check. A pair with any other type name adds no ids.
	/// </summary>
	private async Task<bool> HasPermissionsForMaterialsInsideRecipeComposition(List<(string materialTypeName, List<int> materialIds)> usedMaterials)
	{
		IEnumerable<int> recipeIds = usedMaterials
			.Where(x => x.materialTypeName == QueryProperty.Recipe.Name && x.materialIds.IsNotNullOrEmpty())
			.SelectMany(x => x.materialIds)
			.Distinct();
		IList<ListRecipe> recipes = await GetListObjects<ListRecipe>(recipeIds);
		await CacheSecurityPropertiesForRecipes(recipes);
		bool hasRecipePermissions = _permissions.HasDataPermissionForAll(recipes, EntityPermission.Read);

		IEnumerable<int> ingredientIds = usedMaterials
			.Where(x => x.materialTypeName == QueryProperty.Ingredient.Name && x.materialIds.IsNotNullOrEmpty())
			.SelectMany(x => x.materialIds)
			.Distinct();
		IList<ListIngredient> ingredients = await GetListObjects<ListIngredient>(ingredientIds);
		bool hasIngredientPermissions = _permissions.HasDataPermissionForAll(ingredients, EntityPermission.Read);

		IEnumerable<int> productsMasterIds = usedMaterials
			.Where(x => x.materialTypeName == QueryProperty.ProductMaster.Name && x.materialIds.IsNotNullOrEmpty())
			.SelectMany(x => x.materialIds)
			.Distinct();
		IList<ListProductMaster> productMasters = await GetListObjects<ListProductMaster>(productsMasterIds);
		await CacheSecurityPropertiesForProductMasters(productMasters);
		bool hasProductMasterPermissions = _permissions.HasDataPermissionForAll(productMasters, EntityPermission.Read);

		return hasRecipePermissions && hasIngredientPermissions && hasProductMasterPermissions;
	}

	/// <summary>
	/// Declaration set ids come from both declaration filter kinds; Union merges them and drops
	/// duplicates.
	/// </summary>
	private async Task<bool> HasPermissionsForDeclarationSetFilters(IFilterGroup filterGroup)
	{
		IEnumerable<int> declarationSetIds = FilterGroupHelper.GetFlattenedListOfFilterClauses<IngredientDeclarationFilter>(filterGroup)
			.Where(x => x.DeclarationSetId.HasValue)
			.Select(x => x.DeclarationSetId!.Value)
			.Union(FilterGroupHelper.GetFlattenedListOfFilterClauses<IngredientDeclarationOriginOrAllergenFilter>(filterGroup)
				.Where(x => x.DeclarationSetId.HasValue)
				.Select(x => x.DeclarationSetId!.Value));
		IList<ListDeclarationSet> listDeclarationSets = await GetListObjects<ListDeclarationSet>(declarationSetIds);
		return _permissions.HasDataPermissionForAll(listDeclarationSets, EntityPermission.Read);
	}

	/// <summary>
	/// Takes allergen ids from ingredient allergen clauses, one nullable id per clause, and skips
	/// clauses without one.
	/// </summary>
	private async Task<bool> HasPermissionsForIngredientAllergenValueFilters(IFilterGroup filterGroup)
	{
		List<int> ids = FilterGroupHelper.GetFlattenedListOfFilterClauses<IngredientAllergenValueFilter>(filterGroup)
			.Where(fc => fc.AllergenId.HasValue)
			.Select(fc => fc.AllergenId!.Value)
			.Distinct()
			.ToList();

		IList<ListAllergen> allergens = await GetListObjects<ListAllergen>(ids);
		return _permissions.HasDataPermissionForAll(allergens, EntityPermission.Read);
	}

	/// <summary>
	/// Each formula allergen clause carries a list of allergen ids. All of them are checked as
	/// ListAllergen, like the ingredient allergen ids.
	/// </summary>
	private async Task<bool> HasPermissionsForFormulaAllergenValueFilters(IFilterGroup filterGroup)
	{
		IEnumerable<int> ids = FilterGroupHelper.GetFlattenedListOfFilterClauses<FormulaAllergenValueFilter>(filterGroup)
			.SelectMany(x => x.AllergenIds);

		IList<ListAllergen> allergens = await GetListObjects<ListAllergen>(ids);
		return _permissions.HasDataPermissionForAll(allergens, EntityPermission.Read);
	}

	/// <summary>
	/// Claim ids from every ClaimValueFilter are checked as ListClaim.
	/// </summary>
	private async Task<bool> HasPermissionsForClaimValueFilters(IFilterGroup filterGroup)
	{
		IEnumerable<int> ids = FilterGroupHelper.GetFlattenedListOfFilterClauses<ClaimValueFilter>(filterGroup)
			.SelectMany(x => x.ClaimIds);

		IList<ListClaim> claims = await GetListObjects<ListClaim>(ids);
		return _permissions.HasDataPermissionForAll(claims, EntityPermission.Read);
	}

	/// <summary>
	/// User ids come only from RecipeToApproveByFilter clauses with a non-null UserIds list.
	/// </summary>
	private async Task<bool> HasPermissionsForUsers(IFilterGroup filterGroup)
	{
		IEnumerable<int> userIds = FilterGroupHelper.GetFlattenedListOfFilterClauses<RecipeToApproveByFilter>(filterGroup)
			.Where(x => x.UserIds is not null)
			.SelectMany(x => x.UserIds!)
			.Distinct();
		IList<ListUser> users = await GetListObjects<ListUser>(userIds);
		return _permissions.HasDataPermissionForAll(users, EntityPermission.Read);
	}

	/// <summary>
	/// Loads into the cache the site, customer and animal type of each product master, skipping a
	/// missing animal type. It returns no value. Callers await it before the product master
	/// permission check, so those objects are already cached when the check runs.
	/// </summary>
	private async Task CacheSecurityPropertiesForProductMasters(IEnumerable<ListProductMaster> entities)
	{
		await GetListObjects<ListSite>(entities.Select(x => x.SiteId));
		await GetListObjects<ListAnimalType>(entities.Where(x => x.AnimalTypeId.HasValue).Select(x => x.AnimalTypeId!.Value));
		await GetListObjects<ListCustomer>(entities.Select(x => x.CustomerId));
	}

	/// <summary>
	/// Recipes and rations both delegate to the generic formula routine below.
	/// </summary>
	private Task CacheSecurityPropertiesForRecipes(IEnumerable<ListRecipe> entities)
	{
		return CacheSecurityPropertiesForFormulas(entities);
	}

	private Task CacheSecurityPropertiesForRations(IEnumerable<ListRation> entities)
	{
		return CacheSecurityPropertiesForFormulas(entities);
	}

	/// <summary>
	/// Checks at run time which of IHasSite, IHasCustomer and IHasAnimalType TListFormula
	/// implements. For each one it implements, it caches the referenced sites, customers or animal
	/// types. Example: a formula type that implements IHasSite but neither of the others triggers
	/// only the site load, and a type implementing none triggers no load.
	/// </summary>
	private async Task CacheSecurityPropertiesForFormulas<TListFormula>(IEnumerable<TListFormula> entities)
	{
		if (typeof(IHasSite).IsAssignableFrom(typeof(TListFormula)))
		{
			await GetListObjects<ListSite>(entities.OfType<IHasSite>().Select(x => x.SiteId));
		}
		if (typeof(IHasCustomer).IsAssignableFrom(typeof(TListFormula)))
		{
			await GetListObjects<ListCustomer>(entities.OfType<IHasCustomer>().Select(x => x.CustomerId));
		}
		if (typeof(IHasAnimalType).IsAssignableFrom(typeof(TListFormula)))
		{
			await GetListObjects<ListAnimalType>(entities.OfType<IHasAnimalType>().Select(x => x.AnimalTypeId));
		}
	}
}
