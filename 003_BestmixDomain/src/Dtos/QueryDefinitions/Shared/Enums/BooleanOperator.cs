/*
 * Names the two values a boolean filter can test for, checked and unchecked, each with default
 * display text and a translate token property.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums
{
    public class BooleanOperator : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Checked")]
        public static BooleanOperator Checked;

        [DefaultTranslation("Unchecked")]
        public static BooleanOperator Unchecked;

        public NorrorelTranslateToken TranslateToken { get; set; }
    }
}
