/*
 * Defines the production-order-template values of the information-on-top property list as static
 * fields of a BestmixInformationOnTopProperty subclass, each tagged with a default English caption
 * and a display sequence. Lookups go through the generic NorrorelEnum helpers typed to this class.
 * Both public methods hand results back as the base type, so callers can use them where a
 * BestmixInformationOnTopProperty is expected. GetProductionOrderTemplateSpecific takes the full
 * set of this type and drops the basal quantity entry unless multilevel is allowed.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums {
    public class ProductionOrderTemplateInformationOnTopProperty : BestmixInformationOnTopProperty {

        #region Added properties

        /// <summary>
        /// The DisplaySequence values run without gaps from 1 to 22, in the same order as the
        /// fields are declared; a field inserted between existing ones needs its own number, and
        /// the numbers of later fields do not shift by themselves.
        /// </summary>
        [DefaultTranslation("Basal quantity"), DisplaySequence(1)]
        public static ProductionOrderTemplateInformationOnTopProperty POBasalQuantity;

        [DefaultTranslation("Ingoing quantity"), DisplaySequence(2)]
        public static ProductionOrderTemplateInformationOnTopProperty POIngoingQuantity;

        /// <summary>
        /// The field name POQuantity and its caption "Net quantity" differ, so the caption is no
        /// guide to the field name.
        /// </summary>
        [DefaultTranslation("Net quantity"), DisplaySequence(3)]
        public static ProductionOrderTemplateInformationOnTopProperty POQuantity;

        [DefaultTranslation("Production line"), DisplaySequence(4)]
        public static ProductionOrderTemplateInformationOnTopProperty POProductionLine;

        [DefaultTranslation("Product price"), DisplaySequence(5)]
        public static ProductionOrderTemplateInformationOnTopProperty POProductPrice;

        [DefaultTranslation("Historical product price"), DisplaySequence(6)]
        public static ProductionOrderTemplateInformationOnTopProperty POHistoricalProductPrice;

        [DefaultTranslation("Price list"), DisplaySequence(7)]
        public static ProductionOrderTemplateInformationOnTopProperty POPriceList;

        [DefaultTranslation("Total price"), DisplaySequence(8)]
        public static ProductionOrderTemplateInformationOnTopProperty POTotalPrice;

        [DefaultTranslation("Price"), DisplaySequence(9)]
        public static ProductionOrderTemplateInformationOnTopProperty POPrice;

        [DefaultTranslation("Price per ref nutrient"), DisplaySequence(10)]
        public static ProductionOrderTemplateInformationOnTopProperty POPricePerRefNutr;

        [DefaultTranslation("Previous PO price"), DisplaySequence(11)]
        public static ProductionOrderTemplateInformationOnTopProperty POPreviousPOPrice;

        [DefaultTranslation("Previous PO number"), DisplaySequence(12)]
        public static ProductionOrderTemplateInformationOnTopProperty POPreviousPONumber;

        [DefaultTranslation("PO number"), DisplaySequence(13)]
        public static ProductionOrderTemplateInformationOnTopProperty PONumber;

        [DefaultTranslation("Optimization status"), DisplaySequence(14)]
        public static ProductionOrderTemplateInformationOnTopProperty POOptimizationStatus;

        [DefaultTranslation("Ref nutrient"), DisplaySequence(15)]
        public static ProductionOrderTemplateInformationOnTopProperty POReferenceNutrient;

        [DefaultTranslation("Ref nutrient (Absolute)"), DisplaySequence(16)]
        public static ProductionOrderTemplateInformationOnTopProperty POReferenceNutrientAbsolute;

        [DefaultTranslation("Ref nutrient (On product)"), DisplaySequence(17)]
        public static ProductionOrderTemplateInformationOnTopProperty POReferenceNutrientOnProduct;

        [DefaultTranslation("Ref nutrient (On DM)"), DisplaySequence(18)]
        public static ProductionOrderTemplateInformationOnTopProperty POReferenceNutrientOnDryMatter;

        [DefaultTranslation("Number of batches"), DisplaySequence(19)]
        public static ProductionOrderTemplateInformationOnTopProperty PONumberOfBatches;

        [DefaultTranslation("Batch weight"), DisplaySequence(20)]
        public static ProductionOrderTemplateInformationOnTopProperty POBatchWeight;

        [DefaultTranslation("Evaporation"), DisplaySequence(21)]
        public static ProductionOrderTemplateInformationOnTopProperty POEvaporation;

        [DefaultTranslation("Allocated quantity"), DisplaySequence(22)]
        public static ProductionOrderTemplateInformationOnTopProperty POAllocatedQuantity;
        #endregion


        /// <summary>
        /// The generic argument limits the lookup to this type, but the result is typed as the base
        /// class, so a caller must cast to reach this type.
        /// </summary>
        public static BestmixInformationOnTopProperty GetByName(string name) {
            return NorrorelEnum.GetByName<ProductionOrderTemplateInformationOnTopProperty>(name);
        }

        public static List<BestmixInformationOnTopProperty> GetProductionOrderTemplateSpecific(bool allowMultilevel) {
            // ConvertAll builds a new list of the base type, so the Remove below works on that
            // copy and not on the list GetAll returned.
            var result = NorrorelEnum.GetAll<ProductionOrderTemplateInformationOnTopProperty>().ConvertAll(x => { return (BestmixInformationOnTopProperty)x; });
            // Without multilevel only the basal quantity entry is removed; List.Remove drops the
            // first matching item and does nothing if none matches. For example, if GetAll yields
            // all 22 declared values, the result holds 22 with allowMultilevel true and 21 with it
            // false.
            if (!allowMultilevel) {
                result.Remove(POBasalQuantity);
            }
            return result;
        }
    }

}
