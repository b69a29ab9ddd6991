/*
 * Holds the two ways a swing deviation is measured against its reference, as an absolute value or
 * as a percentage, as a translatable NorrorelEnum with no lookup wrappers of its own.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class SwingDeviationType : NorrorelEnum, IHasTranslateToken
    {
        #region TranslateToken
        /// <summary>
        /// IHasTranslateToken requires this property; it is a plain settable property with no logic
        /// here.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }
        #endregion

        [DefaultTranslation("Absolute from reference")]
        public static SwingDeviationType AbsoluteFromReference;


        [DefaultTranslation("Percentual from reference")]
        public static SwingDeviationType PercentualFromReference;
    }

}
