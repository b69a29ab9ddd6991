/*
 * Filter keys for public API queries: codes, selection and folder codes, versions, created and
 * modified date ranges, currency, dimension, paging and status. Values are implicit from 0 in
 * declared order, so inserting a member shifts every later value.
 */
namespace Bestmix.Domain.PublicApi
{
	public enum PublicApiFilterKey
	{
		AnimalTypeCode,
		Code,
		CustomerCode,
		CustomerFolderCode,
		CustomerFilter,
		FolderCode,
		IngredientCode,
		IngredientFolderCode,
		IngredientSelectionCode,
		IngredientCustomerCode,
		NutrientCode,
		NutrientFolderCode,
		NutrientSelectionCode,
		PricelistCode,
		RationSelectionCode,
		RecipeCode,
		RecipeCustomerCode,
		RecipeSiteCode,
		RecipeVersion,
		RecipeSelectionCode,
		RecipeFolderCode,
		SiteCode,
		SiteFolderCode,
		Version,
		ProductSelectionCode,
		CreatedOnStart,
		CreatedOnEnd,
		ModifiedOnFrom,
		ModifiedOnTill,
		CurrencyCode,
		DimensionCode,
		PageSize,
		PageNumber,
		StatusCode
		
	}
}
