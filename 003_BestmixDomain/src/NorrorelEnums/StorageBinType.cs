/*
 * Holds the two storage bin base shapes, cone and flat, as a translatable NorrorelEnum with no
 * lookup wrappers of its own.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums {
    public class StorageBinType : NorrorelEnum, IHasTranslateToken {
        #region TranslateToken
        /// <summary>
        /// IHasTranslateToken requires this property; it is a plain settable property with no logic
        /// here.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }
        #endregion

        [DefaultTranslation("Cone base")]
        public static StorageBinType ConeBase;

        [DefaultTranslation("Flat base")]
        public static StorageBinType FlatBase;
    }

}
