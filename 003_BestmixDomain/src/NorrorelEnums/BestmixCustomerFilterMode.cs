using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Customer filter modes for <see cref="Customer"/>.
    /// </summary>
    public class BestmixCustomerFilterMode : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// No customer filter for <see cref="Customer"/>.
        /// </summary>
        [DefaultTranslation("All")]
        public static BestmixCustomerFilterMode All;

        /// <summary>
        /// Filter only general <see cref="Customer"/>s.
        /// </summary>
        [DefaultTranslation("Only general")]
        public static BestmixCustomerFilterMode OnlyGeneral;

        /// <summary>
        /// Filter only customer specific <see cref="Customer"/>s.
        /// </summary>
        [DefaultTranslation("Only customer specific")]
        public static BestmixCustomerFilterMode OnlyCustomerSpecific;

        /// <summary>
        /// Translate token
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }
    }
}
