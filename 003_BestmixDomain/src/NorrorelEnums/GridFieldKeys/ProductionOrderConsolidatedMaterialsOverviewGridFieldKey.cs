/*
 * Defines the small key set for a consolidated materials overview grid of production orders: eight
 * static keys with English default captions, plus name lookup and full listing through
 * NorrorelEnum. Unlike the detail and composition grids, it has a Customer column and no
 * percentage, limit or batch columns.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Bestmix.Domain.NorrorelEnums.GridFieldKeys
{
    public class ProductionOrderConsolidatedMaterialsOverviewGridFieldKey : BestmixGridFieldKey
    {
        [DefaultTranslation("Code")]
        public static ProductionOrderConsolidatedMaterialsOverviewGridFieldKey Code;
        [DefaultTranslation("Description")]
        public static ProductionOrderConsolidatedMaterialsOverviewGridFieldKey Descr;
        [DefaultTranslation("Extended description")]
        public static ProductionOrderConsolidatedMaterialsOverviewGridFieldKey ExtDescr;
        /// <summary>
        /// Among the production order key classes in this group, only this grid declares Customer.
        /// Calling GetByName with Customer on another grid's class therefore cannot return this
        /// key, because each class returns its own type.
        /// </summary>
        [DefaultTranslation("Customer")]
        public static ProductionOrderConsolidatedMaterialsOverviewGridFieldKey Customer;
        [DefaultTranslation("Available quantity")]
        public static ProductionOrderConsolidatedMaterialsOverviewGridFieldKey AvailableQuantity;
        [DefaultTranslation("Allocated quantity")]
        public static ProductionOrderConsolidatedMaterialsOverviewGridFieldKey AllocatedQuantity;
        [DefaultTranslation("Minimum")]
        public static ProductionOrderConsolidatedMaterialsOverviewGridFieldKey Minimum;
        [DefaultTranslation("Maximum")]
        public static ProductionOrderConsolidatedMaterialsOverviewGridFieldKey Maximum;

        /// <summary>
        /// Resolves a key from its field name through NorrorelEnum, for example "Customer".
        /// </summary>
        public static ProductionOrderConsolidatedMaterialsOverviewGridFieldKey GetByName(string name)
        {
            return NorrorelEnum.GetByName<ProductionOrderConsolidatedMaterialsOverviewGridFieldKey>(name);
        }

        /// <summary>
        /// Returns all keys of this grid through NorrorelEnum.
        /// </summary>
        public static List<ProductionOrderConsolidatedMaterialsOverviewGridFieldKey> GetAll()
        {
            return NorrorelEnum.GetAll<ProductionOrderConsolidatedMaterialsOverviewGridFieldKey>();
        }
    }
}
