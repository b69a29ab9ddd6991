/*
 * Names the domains that carry a status, such as ingredient, recipe or lot, and converts between
 * these status types and domain types in both directions. GetDomainType and the explicit cast map
 * a member to its BestmixDomainType by comparing Name with the field names, throwing for any
 * unmapped name. GetDomainTypeForDynamicSelections uses the same map but falls back to Article.
 * GetStatusTypeByDomainTypeName goes the other way, starting from a domain type name string. A new
 * member needs a case in all three switches to convert without an exception or the Article
 * fallback.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixStatusType : NorrorelDomainSubType
    {
        [DefaultTranslation("Ingredient")]
        public static BestmixStatusType IngredientStatus;
        [DefaultTranslation("Recipe")]
        public static BestmixStatusType RecipeStatus;
        [DefaultTranslation("Product")]
        public static BestmixStatusType ProductStatus;
        [DefaultTranslation("Product master")]
        public static BestmixStatusType ProductMasterStatus;
        [DefaultTranslation("Ration")]
        public static BestmixStatusType RationStatus;
        [DefaultTranslation("Lot")]
        public static BestmixStatusType LotStatus;
        [DefaultTranslation("Packaging material")]
        public static BestmixStatusType PackagingMaterialStatus;
        [DefaultTranslation("Contract")]
        public static BestmixStatusType ContractStatus;

        public NorrorelDomainType GetDomainType()
        {
            // The case labels are the field names, so Name must hold a member's field name to
            // match; the comparison is an exact, case-sensitive string match.
            switch (Name)
            {
                case "IngredientStatus":
                    return BestmixDomainType.Ingredient;
                case "RecipeStatus":
                    return BestmixDomainType.Recipe;
                case "ProductStatus":
                    return BestmixDomainType.Product;
                case "ProductMasterStatus":
                    return BestmixDomainType.ProductMaster;
                case "RationStatus":
                    return BestmixDomainType.Ration;
                case "LotStatus":
                    return BestmixDomainType.Lot;
                case "PackagingMaterialStatus":
                    return BestmixDomainType.PackagingMaterial;
                case "ContractStatus":
                    return BestmixDomainType.Contract;
                default:
                    // Reached for any Name without a case, so a member added above without a case
                    // here makes its casts fail at run time.
                    throw new NotImplementedException("Status type " + Name + " is not yet implemented or mapped to its domain!");
            }
        }

        public static BestmixStatusType GetStatusTypeByDomainTypeName(string domainTypeName)
        {
            // Takes the domain type's name without the Status suffix, so Lot returns LotStatus.
            // Matching is exact, so lot or LotStatus fall to the default and throw.
            switch (domainTypeName)
            {
                case "Recipe":
                    return RecipeStatus;
                case "Ingredient":
                    return IngredientStatus;
                case "Product":
                    return ProductStatus;
                case "ProductMaster":
                    return ProductMasterStatus;
                case "Ration":
                    return RationStatus;
                case "Lot":
                    return LotStatus;
                case "PackagingMaterial":
                    return PackagingMaterialStatus;
                case "Contract":
                    return ContractStatus;
                default:
                    throw new NotImplementedException("Did you forget to Extend the GetStatusTypeByDomainTypeName for the domaintype: " + domainTypeName);
            }
        }

        public NorrorelDomainType GetDomainTypeForDynamicSelections()
        {
            switch (Name)
            {
                case "IngredientStatus":
                    return BestmixDomainType.Ingredient;
                case "RecipeStatus":
                    return BestmixDomainType.Recipe;
                case "ProductStatus":
                    return BestmixDomainType.Product;
                case "ProductMasterStatus":
                    return BestmixDomainType.ProductMaster;
                case "RationStatus":
                    return BestmixDomainType.Ration;
                case "LotStatus":
                    return BestmixDomainType.Lot;
                case "PackagingMaterialStatus":
                    return BestmixDomainType.PackagingMaterial;
                case "ContractStatus":
                    return BestmixDomainType.Contract;
                default:
                    // Dynamic selections therefore get a result for every member, and a member
                    // missing from this switch is silently treated as Article.
                    return BestmixDomainType.Article;
            }
        }

        public static explicit operator NorrorelDomainType(BestmixStatusType statusType)
        {
            // A null operand throws before GetDomainType is reached, with the same exception type
            // as the unmapped-name path. Example: (NorrorelDomainType)RecipeStatus gives
            // BestmixDomainType.Recipe.
            if (statusType == null) throw new NotImplementedException("Status type cannot be null. Forgot to add new member in this enum?");
            return statusType.GetDomainType();
        }

        public static BestmixStatusType GetByName(string name)
        {
            return GetByName<BestmixStatusType>(name);
        }

        public static List<BestmixStatusType> GetAll()
        {
            return GetAll<BestmixStatusType>();
        }
    }
}
