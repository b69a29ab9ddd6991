/*
 * Declares the column keys of a production order lot composition grid, one static field per column
 * with an English default caption. It resolves them by field name or as a complete list through
 * NorrorelEnum. Besides the identity columns, it covers lot storage (site, bin and location),
 * packaging counts, dates, price, two ignore flags and a memo. It also carries separate
 * Material-prefixed keys for code, descriptions, site and version. Field names and captions differ
 * in places, so code that works from a stored or typed name must use the field name.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Domain.NorrorelEnums.GridFieldKeys
{
    /// <summary>
    /// This class is sealed, unlike the other grid key classes beside it, so no other key class can
    /// derive from it.
    /// </summary>
    public sealed class ProductionOrderLotCompositionGridFieldKey : BestmixGridFieldKey
    {
        [DefaultTranslation("Code")]
        public static ProductionOrderLotCompositionGridFieldKey Code;
        [DefaultTranslation("Description")]
        public static ProductionOrderLotCompositionGridFieldKey Descr;
        [DefaultTranslation("Extended description")]
        public static ProductionOrderLotCompositionGridFieldKey ExtDescr;
        [DefaultTranslation("Internal reference")]
        public static ProductionOrderLotCompositionGridFieldKey InternalReference;
        [DefaultTranslation("Site")]
        public static ProductionOrderLotCompositionGridFieldKey Site;
        [DefaultTranslation("Storage bin")]
        public static ProductionOrderLotCompositionGridFieldKey StorageBin;
        [DefaultTranslation("Storage location")]
        public static ProductionOrderLotCompositionGridFieldKey StorageLocation;
        [DefaultTranslation("Packaging")]
        public static ProductionOrderLotCompositionGridFieldKey Packaging;
        [DefaultTranslation("Average packaging size")]
        public static ProductionOrderLotCompositionGridFieldKey AveragePackagingSize;
        /// <summary>
        /// The leading # in the captions of NumberPackagings and NumberPackagingsPerBatch exists
        /// only in the captions; the field names spell out Number.
        /// </summary>
        [DefaultTranslation("# packagings")]
        public static ProductionOrderLotCompositionGridFieldKey NumberPackagings;
        [DefaultTranslation("# packagings per batch")]
        public static ProductionOrderLotCompositionGridFieldKey NumberPackagingsPerBatch;
        [DefaultTranslation("Status")]
        public static ProductionOrderLotCompositionGridFieldKey Status;
        [DefaultTranslation("Use")]
        public static ProductionOrderLotCompositionGridFieldKey Use;
        [DefaultTranslation("Minimum")]
        public static ProductionOrderLotCompositionGridFieldKey Minimum;
        [DefaultTranslation("Maximum")]
        public static ProductionOrderLotCompositionGridFieldKey Maximum;
        [DefaultTranslation("Minimum quantity")]
        public static ProductionOrderLotCompositionGridFieldKey MinimumQuantity;
        [DefaultTranslation("Maximum quantity")]
        public static ProductionOrderLotCompositionGridFieldKey MaximumQuantity;
        [DefaultTranslation("Minimum batch")]
        public static ProductionOrderLotCompositionGridFieldKey MinimumBatch;
        [DefaultTranslation("Maximum batch")]
        public static ProductionOrderLotCompositionGridFieldKey MaximumBatch;
        /// <summary>
        /// The caption is just %, whereas the Percentage keys of the production order composition
        /// grids read % PO.
        /// </summary>
        [DefaultTranslation("%")]
        public static ProductionOrderLotCompositionGridFieldKey Percentage;
        [DefaultTranslation("Available quantity")]
        public static ProductionOrderLotCompositionGridFieldKey AvailableQuantity;
        [DefaultTranslation("Allocated quantity")]
        public static ProductionOrderLotCompositionGridFieldKey AllocatedQuantity;
        /// <summary>
        /// QuantityPerBatch also exists in the material composition keys, where it belongs to the
        /// snapshot comparison subset. The two are distinct types and cannot be used in place of
        /// each other.
        /// </summary>
        [DefaultTranslation("Quantity per batch")]
        public static ProductionOrderLotCompositionGridFieldKey QuantityPerBatch;
        [DefaultTranslation("Allocated")]
        public static ProductionOrderLotCompositionGridFieldKey Allocated;
        [DefaultTranslation("Intake date")]
        public static ProductionOrderLotCompositionGridFieldKey IntakeDate;
        [DefaultTranslation("Available date")]
        public static ProductionOrderLotCompositionGridFieldKey AvailableDate;
        [DefaultTranslation("Shelf life date")]
        public static ProductionOrderLotCompositionGridFieldKey ShelfLifeDate;
        [DefaultTranslation("Price")]
        public static ProductionOrderLotCompositionGridFieldKey Price;
        /// <summary>
        /// The field name IgnoreCompletePackaging differs from its caption, Ignore full packaging,
        /// and GetByName needs the field name.
        /// </summary>
        [DefaultTranslation("Ignore full packaging")]
        public static ProductionOrderLotCompositionGridFieldKey IgnoreCompletePackaging;
        [DefaultTranslation("Ignore lot analysis")]
        public static ProductionOrderLotCompositionGridFieldKey IgnoreLotAnalysis;
        /// <summary>
        /// The Material-prefixed keys, captioned Material code and so on, are separate from Code,
        /// Descr and ExtDescr above. The grid can therefore show both sets under distinct columns.
        /// </summary>
        [DefaultTranslation("Material code")]
        public static ProductionOrderLotCompositionGridFieldKey MaterialCode;
        [DefaultTranslation("Material description")]
        public static ProductionOrderLotCompositionGridFieldKey MaterialDesc;
        [DefaultTranslation("Material extended description")]
        public static ProductionOrderLotCompositionGridFieldKey MaterialExtDesc;
        [DefaultTranslation("Material site")]
        public static ProductionOrderLotCompositionGridFieldKey MaterialSite;
        [DefaultTranslation("Material version")]
        public static ProductionOrderLotCompositionGridFieldKey MaterialVersion;
        [DefaultTranslation("Memo")]
        public static ProductionOrderLotCompositionGridFieldKey Memo;

        /// <summary>
        /// Resolves a key from its field name through NorrorelEnum, for example "ShelfLifeDate".
        /// </summary>
        public static ProductionOrderLotCompositionGridFieldKey GetByName(string name)
        {
            return NorrorelEnum.GetByName<ProductionOrderLotCompositionGridFieldKey>(name);
        }

        /// <summary>
        /// Returns every key of this grid through NorrorelEnum.
        /// </summary>
        public static List<ProductionOrderLotCompositionGridFieldKey> GetAll()
        {
            return NorrorelEnum.GetAll<ProductionOrderLotCompositionGridFieldKey>();
        }
    }
}
