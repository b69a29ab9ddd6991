/*
 * Defines the two lot kinds, ingredient and product, as a COM-visible NorrorelDomainSubType that
 * the ScriptTypeName attribute ties to the script-side LotType. Two helpers convert between a lot
 * kind name and a BestmixDomainType material name; both match case-sensitively against nameof
 * constants and throw NotImplementedException for any other input.
 */
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Scripting.Common.Enums;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Bestmix.Domain.NorrorelEnums
{
    [ComVisibleAttribute(true)]
    [ScriptTypeName("LotType", typeof(LotType))]
    public class BestmixLotSubType : NorrorelDomainSubType
    {
        #region properties

        [DefaultTranslation("Ingredient")]
        [DefaultTranslationPlural("Ingredients")]
        [ImageName(null)]
        public static BestmixLotSubType IngredientLot;

        [DefaultTranslation("Product")]
        [DefaultTranslationPlural("Products")]
        public static BestmixLotSubType ProductLot;

        #endregion properties

        /// <summary>
        /// naam van lot type bepalen op basis van naam van materiaal type
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static string NameFromMaterialTypeName(string materialTypeName)
        {
            string result = null;
            // The case labels are the literal member names "Product" and "Ingredient" from nameof,
            // while the result is the lot field's Name, so a material name matches only when it
            // equals that member name; null or any other name reaches default and throws.
            switch (materialTypeName)
            {
                case nameof(BestmixDomainType.Product):
                    result = ProductLot.Name;
                    break;
                case nameof(BestmixDomainType.Ingredient):
                    result = IngredientLot.Name;
                    break;
                default:
                    throw new NotImplementedException($"BestmixDomainType {materialTypeName}");
            }

            return result;
        }

        /// <summary>
        /// naam van materiaal type bepalen op basis van naam van lot type
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static string NameToMaterialTypeName(string lotSubTypeName)
        {
            string result = null;
            // Mirror of NameFromMaterialTypeName with labels "ProductLot" and "IngredientLot", so
            // NameToMaterialTypeName("ProductLot") returns BestmixDomainType.Product.Name. The two
            // methods undo each other only when each Name equals its field name.
            switch (lotSubTypeName)
            {
                case nameof(ProductLot):
                    result = BestmixDomainType.Product.Name;
                    break;
                case nameof(IngredientLot):
                    result = BestmixDomainType.Ingredient.Name;
                    break;
                default:
                    throw new NotImplementedException($"{nameof(BestmixLotSubType)} {lotSubTypeName}");
            }

            return result;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BestmixLotSubType GetByName(string name) => GetByName<BestmixLotSubType>(name);

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixLotSubType> GetAll() => GetAll<BestmixLotSubType>();

    }
}
