/*
 * Defines three overlay choices, None, Site and Customer, each with a default display text and a
 * DisplaySequence from 1 to 3, in a NorrorelEnum-derived class. Typed GetByName and GetAll hide
 * the inherited members with new and forward to the generic lookups.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixOverlayType : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// None is a regular member at position 1, not a null value.
        /// </summary>
        [DefaultTranslation("None")]
        [DisplaySequence(1)]
        public static BestmixOverlayType None;

        [DefaultTranslation("Site")]
        [DisplaySequence(2)]
        public static BestmixOverlayType Site;

        [DefaultTranslation("Customer")]
        [DisplaySequence(3)]
        public static BestmixOverlayType Customer;

        public NorrorelTranslateToken TranslateToken { get; set; }

        public new static BestmixOverlayType GetByName(string name)
        {
            return NorrorelEnum.GetByName<BestmixOverlayType>(name);
        }

        public new static List<BestmixOverlayType> GetAll()
        {
            return NorrorelEnum.GetAll<BestmixOverlayType>();
        }
    }
}
