using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Jaldatia.Domain.NorrorelEnums
{
    /// <summary>
    /// Overlay modes, with None ordered first so it leads any sorted display.
    /// </summary>
    public class JaldatiaOverlayType : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("None")]
        [DisplaySequence(1)]
        public static JaldatiaOverlayType None;

        [DefaultTranslation("Site")]
        [DisplaySequence(2)]
        public static JaldatiaOverlayType Site;

        [DefaultTranslation("Customer")]
        [DisplaySequence(3)]
        public static JaldatiaOverlayType Customer;

        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Typed wrapper over the base lookup by name.
        /// </summary>
        public new static JaldatiaOverlayType GetByName(string name)
        {
            return NorrorelEnum.GetByName<JaldatiaOverlayType>(name);
        }

        /// <summary>
        /// Typed wrapper that returns every overlay mode.
        /// </summary>
        public new static List<JaldatiaOverlayType> GetAll()
        {
            return NorrorelEnum.GetAll<JaldatiaOverlayType>();
        }
    }
}
