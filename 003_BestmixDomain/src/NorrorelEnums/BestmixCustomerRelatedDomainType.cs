using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Customer-related data areas. Each value maps to a domain type through
    /// GetNorrorelDomainTypeByCustomerRelatedDomainType, so a new field needs a branch there as well,
    /// or that method throws for it.
    /// </summary>
    public class BestmixCustomerRelatedDomainType : NorrorelEnum, IHasTranslateToken
    {

        /// <summary>
        /// <see cref="Ingredient"/>.
        /// </summary>
	    [DefaultTranslation("Ingredients")]
        public static BestmixCustomerRelatedDomainType Ingredients;

        /// <summary>
        /// <see cref="IngredientCustomerOverlay"/>.
        /// </summary>
        [DefaultTranslation("Ingredient customer analysis")]
        public static BestmixCustomerRelatedDomainType IngredientCustomerAnalysis;

        /// <summary>
        /// <see cref="IngredientPricelist"/>.
        /// </summary> 
        [DefaultTranslation("Ingredient price lists")]
        public static BestmixCustomerRelatedDomainType IngredientPriceLists;

        /// <summary>
        /// <see cref="IngredientPricelistCustomerOverlay"/>.
        /// </summary> 
        [DefaultTranslation("Ingredient customer prices")]
        public static BestmixCustomerRelatedDomainType IngredientCustomerPrices;

        /// <summary>
        /// <see cref="IngredientCustomerOrigin"/>.
        /// </summary> 
        [DefaultTranslation("Ingredient customer origins")]
        public static BestmixCustomerRelatedDomainType IngredientCustomerOrigins;

        /// <summary>
        /// <see cref="Recipe"/>.
        /// </summary>
        [DefaultTranslation("Recipes")]
        public static BestmixCustomerRelatedDomainType Recipes;

        /// <summary>
        /// <see cref="ProductMaster"/>.
        /// </summary>
        [DefaultTranslation("Product masters")]
        public static BestmixCustomerRelatedDomainType ProductMasters;

        /// <summary>
        /// <see cref="Product"/>.
        /// </summary>
        [DefaultTranslation("Products")]
        public static BestmixCustomerRelatedDomainType Products;

        /// <summary>
        /// <see cref="Ration"/>.
        /// </summary>
        [DefaultTranslation("Rations")]
        public static BestmixCustomerRelatedDomainType Rations;

        /// <summary>
        /// <see cref="ForecastList"/>.
        /// </summary> 
        [DefaultTranslation("Forecast lists")]
        public static BestmixCustomerRelatedDomainType ForecastLists;

        /// <summary>
        /// <see cref="Stocklist"/>.
        /// </summary> 
        [DefaultTranslation("Stock lists")]
        public static BestmixCustomerRelatedDomainType StockLists;

        /// <summary>
        /// <see cref="RationProject"/>.
        /// </summary> 
        [DefaultTranslation("Ration projects")]
        public static BestmixCustomerRelatedDomainType RationProjects;

        /// <summary>
        /// <see cref="RecipeProject"/>.
        /// </summary> 
        [DefaultTranslation("Recipe projects")]
        public static BestmixCustomerRelatedDomainType RecipeProjects;

        /// <summary>
        /// <see cref="BestmixDomainType.SharedCustomer"/>.
        /// </summary> 
        [DefaultTranslation("Shared users")]
        public static BestmixCustomerRelatedDomainType SharedUser;

        /// <summary>
        /// <see cref="Finalize"/>.
        /// </summary> 
        [DefaultTranslation("Finalize")]
        public static BestmixCustomerRelatedDomainType Finalize;

        /// <summary>
        /// <see cref="Livestock"/>.
        /// </summary> 
        [DefaultTranslation("Livestock")]
        public static BestmixCustomerRelatedDomainType Livestock;

        /// <summary>
        /// Translate token
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }


        /// <summary>
        /// Returns the enum type by its name.
        /// </summary>
        /// <param name="name">Name to lookup by.</param>
        /// <returns></returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BestmixCustomerRelatedDomainType GetByName(string name)
        {
            return GetByName<BestmixCustomerRelatedDomainType>(name);
        }

        /// <summary>
        /// Returns a list with all available possibilities.
        /// </summary>
        /// <param name="hasProductsFeature">Flag, whether the Products feature is available or not.</param>
        /// <param name="hasProductMastersFeature">Flag, whether the ProductMasters feature is available or not.</param>
        /// <param name="hasLivestockFeature">Flag, whether the Livestock feature is available or not.</param>
        /// <returns></returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixCustomerRelatedDomainType> GetAll(bool hasProductsFeature = true, bool hasProductMastersFeature = true, bool hasLivestockFeature = true)
        {
            // Finalize is never offered in this list, whatever the feature flags say.
            List<BestmixCustomerRelatedDomainType> types =  GetAll<BestmixCustomerRelatedDomainType>().Where(x => x != Finalize).ToList();
            // Each disabled feature removes its own area. With all flags at their default of true,
            // only Finalize is left out.
            if(!hasProductMastersFeature)
            {
                types = types.Where(x => x != ProductMasters).ToList();
            }

            if (!hasProductsFeature)
            {
                types = types.Where(x => x != Products).ToList();
            }

            if (!hasLivestockFeature)
            {
                types = types.Where(x => x != Livestock).ToList();
            }

            return types;
        }

        /// <summary>
        /// Gets the domaintype that is used for the given relateddomaintype.
        /// </summary>
        /// <param name="relatedDomainTypeName">Related domain type.</param>
        /// <returns>The domain type.</returns>
        public static NorrorelDomainType GetNorrorelDomainTypeByCustomerRelatedDomainType(string relatedDomainTypeName)
        {
            // The match is on the Name string and is case-sensitive. A null or unknown name falls
            // through to the exception at the end.
            if (relatedDomainTypeName == Ingredients.Name)
            {
                return BestmixDomainType.Ingredient;
            }
            if (relatedDomainTypeName == IngredientCustomerAnalysis.Name)
            {
                return BestmixDomainType.IngredientCustomerOverlay;
            }
            if (relatedDomainTypeName == IngredientPriceLists.Name)
            {
                return BestmixDomainType.IngredientPricelist;
            }
            if (relatedDomainTypeName == IngredientCustomerPrices.Name)
            {
                return BestmixDomainType.IngredientPricelistCustomerOverlay;
            }
            if (relatedDomainTypeName == IngredientCustomerOrigins.Name)
            {
                return BestmixDomainType.IngredientCustomerOrigin;
            }
            if (relatedDomainTypeName == Recipes.Name)
            {
                return BestmixDomainType.Recipe;
            }
            if (relatedDomainTypeName == ProductMasters.Name)
            {
                return BestmixDomainType.ProductMaster;
            }
            if (relatedDomainTypeName == Products.Name)
            {
                return BestmixDomainType.Product;
            }
            if (relatedDomainTypeName == Rations.Name)
            {
                return BestmixDomainType.Ration;
            }
            if (relatedDomainTypeName == ForecastLists.Name)
            {
                return BestmixDomainType.ForecastList;
            }
            if (relatedDomainTypeName == StockLists.Name)
            {
                return BestmixDomainType.Stocklist;
            }
            if (relatedDomainTypeName == RationProjects.Name)
            {
                return BestmixDomainType.RationProject;
            }
            if (relatedDomainTypeName == RecipeProjects.Name)
            {
                return BestmixDomainType.RecipeProject;
            }
            if (relatedDomainTypeName == SharedUser.Name)
            {
                return BestmixDomainType.SharedCustomer;
            }
            // Finalize and Livestock are valid names, but they have no domain type, so callers
            // must handle a null result.
            if (relatedDomainTypeName == BestmixCustomerRelatedDomainType.Finalize.Name)
            {
                return null;
            }
            if (relatedDomainTypeName == BestmixCustomerRelatedDomainType.Livestock.Name)
            {
                return null;
            }
            // Reached for any name not handled above, including null.
            throw new NorrorelException(NorrorelExceptionCode.Enums, (string)null, null, null, null);
        }
    }
}
