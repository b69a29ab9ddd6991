/*
 * Declares two GHS ingredient kinds, component and mixture, as static instances. Unlike its
 * siblings, it derives from NorrorelDomainSubType rather than NorrorelEnum and has no translate
 * token property.
 */
namespace Bestmix.Domain.NorrorelEnums
{
    using System.Collections.Generic;
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;

    public class BestmixIngredientGhsType : NorrorelDomainSubType
    {
        #region Public Fields

        /// <summary>
        /// Component.
        /// </summary>
        [DefaultTranslation("Component")]
        public static BestmixIngredientGhsType Component;

        /// <summary>
        /// Mixture.
        /// </summary>
        [DefaultTranslation("Mixture")]
        public static BestmixIngredientGhsType Mixture;

        #endregion

        #region Public Methods

        public static BestmixIngredientGhsType GetByName(string name)
        {
            return GetByName<BestmixIngredientGhsType>(name);
        }

        /// <summary>
        /// Passes this type to the inherited generic helper; nothing here filters or orders the
        /// result.
        /// </summary>
        public static List<BestmixIngredientGhsType> GetAll()
        {
            return GetAll<BestmixIngredientGhsType>();
        }

        #endregion
    }
}
