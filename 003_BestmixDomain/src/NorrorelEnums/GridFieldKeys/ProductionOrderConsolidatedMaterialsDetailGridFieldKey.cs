/*
 * Holds the column keys of a consolidated materials detail grid for production orders, one static
 * field per column, each with an English default caption from DefaultTranslation. Compared with
 * the consolidated composition keys, it adds AvailableQuantity and drops ExtraConstraint and the
 * product-side columns Weight, PercentageProduct and OnType. It keeps only the PO-side Percentage
 * and OnTypePO. Lookup by field name and listing of the whole set both go through NorrorelEnum,
 * typed to this class.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Bestmix.Domain.NorrorelEnums.GridFieldKeys
{
    /// <summary>
    /// The static fields are declared without initializers, and no code in this class assigns them.
    /// </summary>
    public class ProductionOrderConsolidatedMaterialsDetailGridFieldKey : BestmixGridFieldKey
    {
        [DefaultTranslation("Code")]
        public static ProductionOrderConsolidatedMaterialsDetailGridFieldKey Code;
        [DefaultTranslation("Description")]
        public static ProductionOrderConsolidatedMaterialsDetailGridFieldKey Descr;
        [DefaultTranslation("Extended description")]
        public static ProductionOrderConsolidatedMaterialsDetailGridFieldKey ExtDescr;
        [DefaultTranslation("Minimum")]
        public static ProductionOrderConsolidatedMaterialsDetailGridFieldKey Minimum;
        [DefaultTranslation("Maximum")]
        public static ProductionOrderConsolidatedMaterialsDetailGridFieldKey Maximum;
        [DefaultTranslation("Lower limit")]
        public static ProductionOrderConsolidatedMaterialsDetailGridFieldKey LowerLimit;
        [DefaultTranslation("Upper limit")]
        public static ProductionOrderConsolidatedMaterialsDetailGridFieldKey UpperLimit;
        [DefaultTranslation("Available quantity")]
        public static ProductionOrderConsolidatedMaterialsDetailGridFieldKey AvailableQuantity;
        [DefaultTranslation("Allocated quantity")]
        public static ProductionOrderConsolidatedMaterialsDetailGridFieldKey AllocatedQuantity;
        /// <summary>
        /// The caption is % PO, but GetByName expects the field name Percentage.
        /// </summary>
        [DefaultTranslation("% PO")]
        public static ProductionOrderConsolidatedMaterialsDetailGridFieldKey Percentage;
        [DefaultTranslation("Type")]
        public static ProductionOrderConsolidatedMaterialsDetailGridFieldKey Type;
        [DefaultTranslation("On type PO")]
        public static ProductionOrderConsolidatedMaterialsDetailGridFieldKey OnTypePO;
        [DefaultTranslation("Minimum quantity")]
        public static ProductionOrderConsolidatedMaterialsDetailGridFieldKey MinimumQuantity;
        [DefaultTranslation("Maximum quantity")]
        public static ProductionOrderConsolidatedMaterialsDetailGridFieldKey MaximumQuantity;
        /// <summary>
        /// MinimumBatch and MaximumBatch are separate keys from MinimumQuantity and
        /// MaximumQuantity, each with its own caption, so a grid can show either pair or both.
        /// </summary>
        [DefaultTranslation("Minimum batch")]
        public static ProductionOrderConsolidatedMaterialsDetailGridFieldKey MinimumBatch;
        [DefaultTranslation("Maximum batch")]
        public static ProductionOrderConsolidatedMaterialsDetailGridFieldKey MaximumBatch;

        /// <summary>
        /// Resolves a key from its field name, for example "MinimumBatch", through NorrorelEnum.
        /// </summary>
        public static ProductionOrderConsolidatedMaterialsDetailGridFieldKey GetByName(string name)
        {
            return NorrorelEnum.GetByName<ProductionOrderConsolidatedMaterialsDetailGridFieldKey>(name);
        }

        /// <summary>
        /// Returns every key of this grid through NorrorelEnum, so adding or removing a field
        /// changes the column set.
        /// </summary>
        public static List<ProductionOrderConsolidatedMaterialsDetailGridFieldKey> GetAll()
        {
            return NorrorelEnum.GetAll<ProductionOrderConsolidatedMaterialsDetailGridFieldKey>();
        }
    }
}
