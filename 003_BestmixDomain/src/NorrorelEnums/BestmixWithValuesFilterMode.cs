/*
 * Holds the two modes of a filter that shows either all entries or only those with values, each
 * with a default caption. No typed GetByName or GetAll is declared here.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixWithValuesFilterMode : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("All")]
        public static BestmixWithValuesFilterMode All;

        [DefaultTranslation("With values")]
        public static BestmixWithValuesFilterMode WithValues;

        public NorrorelTranslateToken TranslateToken { get; set; }
    }
}
