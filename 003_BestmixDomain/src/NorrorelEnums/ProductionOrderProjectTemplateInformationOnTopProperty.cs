/*
 * Defines the information-on-top properties specific to production order project templates: price
 * list, production line, current and previous price and total price, and optimization status.
 * Display sequence attributes order them. The class derives from BestmixInformationOnTopProperty,
 * and both lookups hand results back typed as that base, so callers can mix them with other
 * information-on-top properties.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using System.Collections.Generic;
using System.Linq;


namespace Bestmix.Domain.NorrorelEnums
{
    public class ProductionOrderProjectTemplateInformationOnTopProperty : BestmixInformationOnTopProperty
    {
        /// <summary>
        /// DisplaySequence runs 1 to 7 in declaration order. The price pair and the total price
        /// pair sit next to each other.
        /// </summary>
        [DefaultTranslation("Price list")]
        [DisplaySequence(1)]
        public static ProductionOrderProjectTemplateInformationOnTopProperty POProj_PriceList;

        [DefaultTranslation("Production line")]
        [DisplaySequence(2)]
        public static ProductionOrderProjectTemplateInformationOnTopProperty POProj_ProductionLine;

        [DefaultTranslation("Price")]
        [DisplaySequence(3)]
        public static ProductionOrderProjectTemplateInformationOnTopProperty POProj_Price;

        [DefaultTranslation("Previous price")]
        [DisplaySequence(4)]
        public static ProductionOrderProjectTemplateInformationOnTopProperty POProj_PreviousPrice;

        [DefaultTranslation("Total price")]
        [DisplaySequence(5)]
        public static ProductionOrderProjectTemplateInformationOnTopProperty POProj_TotalPrice;

        [DefaultTranslation("Previous total price")]
        [DisplaySequence(6)]
        public static ProductionOrderProjectTemplateInformationOnTopProperty POProj_PreviousTotalPrice;

        [DefaultTranslation("Optimization status")]
        [DisplaySequence(7)]
        public static ProductionOrderProjectTemplateInformationOnTopProperty POProj_OptimizationStatus;

        /// <summary>
        /// Looks up among this class's members, but the declared return type is the base class.
        /// Callers must cast to reach derived-only members.
        /// </summary>
        public new static BestmixInformationOnTopProperty GetByName(string name)
        {
            return NorrorelEnum.GetByName<ProductionOrderProjectTemplateInformationOnTopProperty>(name);
        }

        /// <summary>
        /// Returns this class's members typed as the base class, ready to be combined with other
        /// information-on-top lists.
        /// </summary>
        public static List<BestmixInformationOnTopProperty> GetProductionOrderProjectTemplateSpecific()
        {
            // ToList copies the generic result. ConvertAll with the identity lambda then builds a
            // List of the base type, because a List of the derived type cannot be passed where a
            // List of the base is expected.
            return NorrorelEnum.GetAll<ProductionOrderProjectTemplateInformationOnTopProperty>().ToList().ConvertAll<BestmixInformationOnTopProperty>(x => x);
        }
    }
}
