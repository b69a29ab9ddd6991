using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// DisplaySequence controls the order in which options are shown: the active version comes
    /// first, then validity dates.
    /// </summary>
    public class BestmixDefaultProductVersion : NorrorelEnum, IHasTranslateToken, IHasDisplaySequence
    {
        /// <summary>
        /// Default product version <see cref="UseActiveVersion"/>.
        /// </summary>
        [DefaultTranslation("Use active version")]
        [DisplaySequence(1)]
        public static BestmixDefaultProductVersion UseActiveVersion;

        /// <summary>
        /// Default product version <see cref="UseValidityDates"/>.
        /// </summary>
        [DefaultTranslation("Use validity date")]
        [DisplaySequence(2)]
        public static BestmixDefaultProductVersion UseValidityDates;

        /// <summary>
        /// Translate token
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Display sequence.
        /// </summary>
        public double? DisplaySequence { get; set; }
    }
}
