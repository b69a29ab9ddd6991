/*
 * Describes one stock lot for import and export: storage place, linked material with its site and
 * version, address and references, dates, quantity and price, status and packaging, plus analysis
 * and description lists that start empty. It has no audit fields and no logic.
 */
namespace Bestmix.ImportExport.Domain.DomainObjects
{
    using System.Collections.Generic;
    using System;
    using Bestmix.ImportExport.Domain.DomainInterfaces;

    using Bestmix.ImportExport.Domain.DomainObjects;
    using Dtos;
    using Newtonsoft.Json;

    public class ImportExportLot: IImportExport
    {
        /// <summary>
        /// LotCode, LinkedMaterialTypeName, MaterialCode and QuantityUnitCode are Required.Always,
        /// so Newtonsoft deserialization throws when any of them is missing or null.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string LotCode { get; set; }
        public string StorageBin { get; set; }
        public string StorageLocation { get; set; }
        public string LotSiteCode { get; set; }
        public string MaterialSiteCode { get; set; }
        [JsonProperty(Required = Required.Always)]
        public string LinkedMaterialTypeName { get; set; }
        [JsonProperty(Required = Required.Always)]
        public string MaterialCode { get; set; }
        public string ProductMasterCode { get; set; }
        public int? MaterialVersion { get; set; }
        public double? AveragePackagingWeight { get; set; }
        public string AddressType { get; set; }
        public string AddressNumber { get; set; }
        public string InternalReference { get; set; }
        public string ExternalReference { get; set; }
        public DateTime? IntakeDate { get; set; }
        public DateTime? ShelflifeDate { get; set; }
        public DateTime? AvailableDate { get; set; }
        /// <summary>
        /// AvailableQuantity and UnlimitedQuantity are both nullable and independent here, while
        /// QuantityUnitCode must be present even when no quantity is given.
        /// </summary>
        public double? AvailableQuantity { get; set; }
        [JsonProperty(Required = Required.Always)]
        public string QuantityUnitCode { get; set; }
        public bool? UnlimitedQuantity { get; set; }
        public double? Price { get; set; }
        public string CurrencyCode { get; set; }
        public string ArticleType { get; set; }
        public string StatusCode { get; set; }
        public string PackagingCode { get; set; }
        public string Memo { get; set; }
        /// <summary>
        /// This nullable Version is separate from MaterialVersion above.
        /// </summary>
        public int? Version { get; set; }
        public List<ImportExportAnalysisValue> Analysis { get; set; } = new();
        public List<ImportExportTranslation> Description { get; set; } = new();
        public List<ImportExportTranslation> DescriptionExtended { get; set; } = new();
    }
}
