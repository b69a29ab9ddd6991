using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// How a deviation is expressed. DisplaySequence sets the order in which the options are shown.
    /// </summary>
    public class BestmixDeviationType : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// Deviation type <see cref="Absolute"/>.
        /// </summary>
        [DefaultTranslation("Absolute")]
        [DisplaySequence(1)]
        public static BestmixDeviationType Absolute;

        /// <summary>
        /// Deviation type <see cref="Percentual"/>.
        /// </summary>
        [DefaultTranslation("Percentual")]
        [DisplaySequence(2)]
        public static BestmixDeviationType Percentual;

        /// <summary>
        /// Deviation type <see cref="AbsoluteAndPercentual"/>.
        /// </summary>
        [DefaultTranslation("Absolute and percentual")]
        [DisplaySequence(3)]
        public static BestmixDeviationType AbsoluteAndPercentual;

        /// <summary>
        /// Translate token
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }
    }
}
