/*
 * Defines the column keys of a production order material composition grid as static fields of a
 * BestmixGridFieldKey subclass with English default captions. It exposes them by name, as a
 * complete list, and as a fixed subset for snapshot comparison. GetByName and GetAll go through
 * NorrorelEnum, while GetForSnapshotComparisonComposition builds its list directly from three of
 * the static fields. It is the widest of the production order composition key sets, with site,
 * version, capacity and rounding columns besides the percentage, quantity and batch ones.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Bestmix.Domain.NorrorelEnums.GridFieldKeys
{
    /// <summary>
    /// Not sealed. Like the other key classes beside it, it declares no instance members of its
    /// own.
    /// </summary>
    public class ProductionOrderMaterialCompositionGridFieldKey : BestmixGridFieldKey
    {
        [DefaultTranslation("Code")]
        public static ProductionOrderMaterialCompositionGridFieldKey Code;
        [DefaultTranslation("Description")]
        public static ProductionOrderMaterialCompositionGridFieldKey Descr;
        [DefaultTranslation("Extended description")]
        public static ProductionOrderMaterialCompositionGridFieldKey ExtDescr;
        [DefaultTranslation("Site")]
        public static ProductionOrderMaterialCompositionGridFieldKey Site;
        [DefaultTranslation("Version")]
        public static ProductionOrderMaterialCompositionGridFieldKey Version;
        [DefaultTranslation("Product IW")]
        public static ProductionOrderMaterialCompositionGridFieldKey Weight;
        [DefaultTranslation("Type")]
        public static ProductionOrderMaterialCompositionGridFieldKey Type;
        [DefaultTranslation("On type product")]
        public static ProductionOrderMaterialCompositionGridFieldKey OnType;
        /// <summary>
        /// ProductionMinimum is captioned Threshold and Capacity is captioned Max capacity. Like
        /// StepValue, they are found only under their field names.
        /// </summary>
        [DefaultTranslation("Threshold")]
        public static ProductionOrderMaterialCompositionGridFieldKey ProductionMinimum;
        [DefaultTranslation("Max capacity")]
        public static ProductionOrderMaterialCompositionGridFieldKey Capacity;
        [DefaultTranslation("Rounding factor")]
        public static ProductionOrderMaterialCompositionGridFieldKey StepValue;
        [DefaultTranslation("Lower limit")]
        public static ProductionOrderMaterialCompositionGridFieldKey LowerLimit;
        [DefaultTranslation("Upper limit")]
        public static ProductionOrderMaterialCompositionGridFieldKey UpperLimit;
        [DefaultTranslation("% PO")]
        public static ProductionOrderMaterialCompositionGridFieldKey Percentage;
        [DefaultTranslation("On type PO")]
        public static ProductionOrderMaterialCompositionGridFieldKey OnTypePO;
        /// <summary>
        /// This grid has three share columns: Percentage (% PO), PercentagePreviousPO and
        /// PercentageProduct. Only Percentage is in the snapshot comparison subset.
        /// </summary>
        [DefaultTranslation("% previous PO")]
        public static ProductionOrderMaterialCompositionGridFieldKey PercentagePreviousPO;
        [DefaultTranslation("% product")]
        public static ProductionOrderMaterialCompositionGridFieldKey PercentageProduct;
        [DefaultTranslation("Available quantity")]
        public static ProductionOrderMaterialCompositionGridFieldKey AvailableQuantity;
        [DefaultTranslation("Allocated quantity")]
        public static ProductionOrderMaterialCompositionGridFieldKey AllocatedQuantity;
        [DefaultTranslation("Quantity per batch")]
        public static ProductionOrderMaterialCompositionGridFieldKey QuantityPerBatch;
        [DefaultTranslation("Lots")]
        public static ProductionOrderMaterialCompositionGridFieldKey Lots;
        [DefaultTranslation("Allocated")]
        public static ProductionOrderMaterialCompositionGridFieldKey Allocated;
        [DefaultTranslation("Use")]
        public static ProductionOrderMaterialCompositionGridFieldKey Use;
        [DefaultTranslation("Minimum")]
        public static ProductionOrderMaterialCompositionGridFieldKey Minimum;
        [DefaultTranslation("Maximum")]
        public static ProductionOrderMaterialCompositionGridFieldKey Maximum;
        [DefaultTranslation("Minimum quantity")]
        public static ProductionOrderMaterialCompositionGridFieldKey MinimumQuantity;
        [DefaultTranslation("Maximum quantity")]
        public static ProductionOrderMaterialCompositionGridFieldKey MaximumQuantity;
        [DefaultTranslation("Minimum batch")]
        public static ProductionOrderMaterialCompositionGridFieldKey MinimumBatch;
        [DefaultTranslation("Maximum batch")]
        public static ProductionOrderMaterialCompositionGridFieldKey MaximumBatch;

        /// <summary>
        /// Resolves a key from its field name through NorrorelEnum, for example "StepValue" and not
        /// "Rounding factor".
        /// </summary>
        public static ProductionOrderMaterialCompositionGridFieldKey GetByName(string name)
        {
            return NorrorelEnum.GetByName<ProductionOrderMaterialCompositionGridFieldKey>(name);
        }

        /// <summary>
        /// Returns all keys of this grid through NorrorelEnum.
        /// </summary>
        public static List<ProductionOrderMaterialCompositionGridFieldKey> GetAll()
        {
            return NorrorelEnum.GetAll<ProductionOrderMaterialCompositionGridFieldKey>();
        }

        /// <summary>
        /// Gets a list with the fields relevant for snapshot comparison composition
        /// </summary>
        public static List<ProductionOrderMaterialCompositionGridFieldKey> GetForSnapshotComparisonComposition()
        {
            // Each call builds a new list, so a caller can add or remove items without changing
            // what the next caller gets. The list order is always Percentage, AllocatedQuantity,
            // QuantityPerBatch. The fields are read on each call, not cached. The target-typed
            // new() needs C# 9 or later.
            return new()
            {
                Percentage,
                AllocatedQuantity, 
                QuantityPerBatch
            };
        }
    }
}
