/*
 * Lists the column keys of a consolidated material composition grid for production orders as
 * static fields of a BestmixGridFieldKey subclass, each carrying an English default caption. The
 * same field names appear in the other production order grid key classes, but each class is its
 * own type, so this Code and another grid's Code are different keys. GetByName and GetAll delegate
 * to NorrorelEnum with this class as the type argument, so their results are typed to this grid's
 * keys.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Bestmix.Domain.NorrorelEnums.GridFieldKeys
{
    /// <summary>
    /// Not sealed, unlike the lot composition keys. The static fields carry no initializers, and
    /// nothing in this class assigns them.
    /// </summary>
    public class ProductionOrderConsolidatedMaterialCompositionGridFieldKey : BestmixGridFieldKey
    {
        [DefaultTranslation("Code")]
        public static ProductionOrderConsolidatedMaterialCompositionGridFieldKey Code;
        [DefaultTranslation("Description")]
        public static ProductionOrderConsolidatedMaterialCompositionGridFieldKey Descr;
        [DefaultTranslation("Extended description")]
        public static ProductionOrderConsolidatedMaterialCompositionGridFieldKey ExtDescr;
        [DefaultTranslation("Extra constraint")]
        public static ProductionOrderConsolidatedMaterialCompositionGridFieldKey ExtraConstraint;
        [DefaultTranslation("Minimum")]
        public static ProductionOrderConsolidatedMaterialCompositionGridFieldKey Minimum;
        [DefaultTranslation("Maximum")]
        public static ProductionOrderConsolidatedMaterialCompositionGridFieldKey Maximum;
        [DefaultTranslation("Lower limit")]
        public static ProductionOrderConsolidatedMaterialCompositionGridFieldKey LowerLimit;
        [DefaultTranslation("Upper limit")]
        public static ProductionOrderConsolidatedMaterialCompositionGridFieldKey UpperLimit;
        /// <summary>
        /// The field name is Weight but the caption reads Product IW, so a lookup by name needs
        /// Weight.
        /// </summary>
        [DefaultTranslation("Product IW")]
        public static ProductionOrderConsolidatedMaterialCompositionGridFieldKey Weight;
        /// <summary>
        /// Two share columns sit side by side here: Percentage is captioned % PO and
        /// PercentageProduct is captioned % product. OnType and OnTypePO below follow the same
        /// product and PO split in their captions.
        /// </summary>
        [DefaultTranslation("% PO")]
        public static ProductionOrderConsolidatedMaterialCompositionGridFieldKey Percentage;
        [DefaultTranslation("% product")]
        public static ProductionOrderConsolidatedMaterialCompositionGridFieldKey PercentageProduct;
        [DefaultTranslation("Type")]
        public static ProductionOrderConsolidatedMaterialCompositionGridFieldKey Type;
        [DefaultTranslation("On type product")]
        public static ProductionOrderConsolidatedMaterialCompositionGridFieldKey OnType;
        [DefaultTranslation("On type PO")]
        public static ProductionOrderConsolidatedMaterialCompositionGridFieldKey OnTypePO;
        [DefaultTranslation("Allocated quantity")]
        public static ProductionOrderConsolidatedMaterialCompositionGridFieldKey AllocatedQuantity;
        [DefaultTranslation("Minimum quantity")]
        public static ProductionOrderConsolidatedMaterialCompositionGridFieldKey MinimumQuantity;
        [DefaultTranslation("Maximum quantity")]
        public static ProductionOrderConsolidatedMaterialCompositionGridFieldKey MaximumQuantity;
        [DefaultTranslation("Minimum batch")]
        public static ProductionOrderConsolidatedMaterialCompositionGridFieldKey MinimumBatch;
        [DefaultTranslation("Maximum batch")]
        public static ProductionOrderConsolidatedMaterialCompositionGridFieldKey MaximumBatch;

        /// <summary>
        /// Resolves a key from its field name through NorrorelEnum, for example "OnTypePO" gives
        /// the key captioned "On type PO".
        /// </summary>
        public static ProductionOrderConsolidatedMaterialCompositionGridFieldKey GetByName(string name)
        {
            return NorrorelEnum.GetByName<ProductionOrderConsolidatedMaterialCompositionGridFieldKey>(name);
        }

        /// <summary>
        /// Returns all keys of this grid through NorrorelEnum.
        /// </summary>
        public static List<ProductionOrderConsolidatedMaterialCompositionGridFieldKey> GetAll()
        {
            return NorrorelEnum.GetAll<ProductionOrderConsolidatedMaterialCompositionGridFieldKey>();
        }
    }
}
