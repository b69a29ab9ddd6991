/*
 * Declares column keys for a grid of production orders, each carrying only a default caption.
 * GetByName and GetAll delegate to the framework's NorrorelEnum lookups. Grid keys hold no form
 * settings, so GetAll returns a plain list of keys instead of a map from keys to settings.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Bestmix.Domain.NorrorelEnums.GridFieldKeys
{
    public class ProductionOrderProjectProductionOrdersGridFieldKey : BestmixGridFieldKey
    {
        [DefaultTranslation("Use")]
        public static ProductionOrderProjectProductionOrdersGridFieldKey Use;

        [DefaultTranslation("Code")]
        public static ProductionOrderProjectProductionOrdersGridFieldKey Code;
        [DefaultTranslation("Description")]
        public static ProductionOrderProjectProductionOrdersGridFieldKey Descr;
        
        [DefaultTranslation("Extended description")]
        public static ProductionOrderProjectProductionOrdersGridFieldKey ExtDescr;

        /// <summary>
        /// ProductCode through ProductDescription describe each row's product, separate from the
        /// order's own Code, Descr and ExtDescr keys.
        /// </summary>
        [DefaultTranslation("Product code")]
        public static ProductionOrderProjectProductionOrdersGridFieldKey ProductCode;

        [DefaultTranslation("Product site")]
        public static ProductionOrderProjectProductionOrdersGridFieldKey ProductSite;

        [DefaultTranslation("Product customer")]
        public static ProductionOrderProjectProductionOrdersGridFieldKey ProductCustomer;

        [DefaultTranslation("Product description")]
        public static ProductionOrderProjectProductionOrdersGridFieldKey ProductDescription;

        /// <summary>
        /// Two separate quantity keys, ingoing and net, each with its own caption.
        /// </summary>
        [DefaultTranslation("Ingoing quantity")]
        public static ProductionOrderProjectProductionOrdersGridFieldKey IngoingQuantity;
       
        [DefaultTranslation("Net quantity")]
        public static ProductionOrderProjectProductionOrdersGridFieldKey NetQuantity;
       
        [DefaultTranslation("Price")]
        public static ProductionOrderProjectProductionOrdersGridFieldKey Price;

        [DefaultTranslation("Production date")]
        public static ProductionOrderProjectProductionOrdersGridFieldKey ProductionDate;

        [DefaultTranslation("Production line")]
        public static ProductionOrderProjectProductionOrdersGridFieldKey ProductionLine;


        #region DistinctiveMethods

        /// <summary>
        /// Returns the key whose name matches, through the framework's generic lookup.
        /// </summary>
        public static ProductionOrderProjectProductionOrdersGridFieldKey GetByName(string name)
        {
            return NorrorelEnum.GetByName<ProductionOrderProjectProductionOrdersGridFieldKey>(name);
        }

        /// <summary>
        /// Returns every declared key as a list, with none of the per-domain-type filtering the
        /// form field keys apply.
        /// </summary>
        public static List<ProductionOrderProjectProductionOrdersGridFieldKey> GetAll()
        {
            return NorrorelEnum.GetAll<ProductionOrderProjectProductionOrdersGridFieldKey>();
        }

        #endregion
    }
}
