/*
 * Defines two ways to order a composition, by MaterialCode or by Percentage, with default display
 * texts and a translate token. Typed GetByName and GetAll hide the base members with new and
 * forward to the generic NorrorelEnum lookups.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixOrderCompositionType: NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Material code")]
        public static BestmixOrderCompositionType MaterialCode;

        /// <summary>
        /// The display text spells out descending order, which the field name Percentage does not.
        /// </summary>
        [DefaultTranslation("Percentage (descending)")]
        public static BestmixOrderCompositionType Percentage;

        public NorrorelTranslateToken TranslateToken { get; set; }
        
        public new static BestmixOrderCompositionType GetByName(string name)
        {
            return NorrorelEnum.GetByName<BestmixOrderCompositionType>(name);
        }

        public new static List<BestmixOrderCompositionType> GetAll()
        {
            return NorrorelEnum.GetAll<BestmixOrderCompositionType>();
        }
    }
}
