/*
 * Declares three grid column keys, each carrying only a default caption. Unlike the form field
 * keys, they bind no property and no display setting.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Bestmix.Domain.Attributes;

namespace Bestmix.Domain.NorrorelEnums.GridFieldKeys
{
    public sealed class ProductionOrderNutrientControlGridFieldKey : BestmixGridFieldKey
    {
        [DefaultTranslation("Analysis")]
        public static ProductionOrderNutrientControlGridFieldKey Analysis;
       
        [DefaultTranslation("Contribution (abs)")]
        public static ProductionOrderNutrientControlGridFieldKey ContributionAbsolute;
       
        [DefaultTranslation("Contribution (%)")]
        public static ProductionOrderNutrientControlGridFieldKey ContributionPercentage;
    }
}
