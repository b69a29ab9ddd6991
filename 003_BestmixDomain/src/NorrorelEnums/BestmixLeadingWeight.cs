/*
 * Two choices of leading weight, ingoing or net, listed in that order by their display sequences 1
 * and 2, with translation defaults. Unlike its sibling classes it declares no GetByName or GetAll
 * helpers.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixLeadingWeight : NorrorelEnum, IHasTranslateToken, IHasDisplaySequence
    {
        [DisplaySequence(1)]
        [DefaultTranslation("Ingoing weight")]
        public static BestmixLeadingWeight IngoingWeight;

        [DisplaySequence(2)]
        [DefaultTranslation("Net weight")]
        public static BestmixLeadingWeight NetWeight;

        /// <inheritdoc />
        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <inheritdoc />
        public double? DisplaySequence { get; set; }
    }
}
