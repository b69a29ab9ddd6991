/*
 * Defines the two contract sub types, Agreement and Option, as a NorrorelDomainSubType, and maps
 * between them and domain type names. NameFromContractSubTypeName turns the domain names Product
 * and Ingredient into the Name of Option and Agreement. NameToContractSubTypeName maps Option and
 * Agreement back to the Name of BestmixDomainType.Product and Ingredient, so the two switches must
 * stay in step. Both methods throw for any other input.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// ComVisible(true) exposes the public members of this type to COM clients.
    /// </summary>
    [ComVisible(true)]
    public class BestmixContractSubType : NorrorelDomainSubType
    {
        #region instances
        [ImageName(null)]
        [DefaultTranslation("Agreement")]
        [DefaultTranslationPlural("Agreements")]
        public static BestmixContractSubType Agreement;

        [DefaultTranslation("Option")]
        [DefaultTranslationPlural("Options")]
        public static BestmixContractSubType Option;

        #endregion

        #region methods

        /// <summary>
        /// Returns the ContractSubType for the given BestmixDomainType
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static string NameFromContractSubTypeName(string materialTypeName)
        {
            string result = null;
            // Matching is exact and case-sensitive: "Product" gives Option.Name, but "product"
            // falls to default, and a null input lands in default as well.
            switch (materialTypeName)
            {
                case "Product":
                    result = Option.Name;
                    break;
                case "Ingredient":
                    result = Agreement.Name;
                    break;
                default:
                    // The message carries the rejected name, which shows which domain type lacks a
                    // mapping.
                    throw new NotImplementedException("BestmixDomainType " + materialTypeName);
            }

            return result;
        }

        /// <summary>
        /// Returns the BestmixDomainType for the given ContractSubType
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static string NameToContractSubTypeName(string lotSubTypeName)
        {
            string result;

            // This is the inverse of the mapping above: "Option" gives
            // BestmixDomainType.Product.Name and "Agreement" gives
            // BestmixDomainType.Ingredient.Name. A new sub type needs a case in both switches.
            switch (lotSubTypeName)
            {
                case "Option":
                    result = BestmixDomainType.Product.Name;
                    break;
                case "Agreement":
                    result = BestmixDomainType.Ingredient.Name;
                    break;
                default:
                    // Any other value, including null or a different casing, throws, and the
                    // message names the unmapped input.
                    throw new NotImplementedException("BestmixContractSubType " + lotSubTypeName);
            }

            return result;
        }

        /// <summary>
        /// Gets the instance with the given name.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new BestmixContractSubType GetByName(string name)
        {
            return GetByName<BestmixContractSubType>(name);
        } // GetByName

        /// <summary>
        /// Gets all instances of this NorrorelEnum as a list.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new List<BestmixContractSubType> GetAll()
        {
            return GetAll<BestmixContractSubType>();
        } // GetAll

        #endregion methods
    } // BestmixContractSubType
}
