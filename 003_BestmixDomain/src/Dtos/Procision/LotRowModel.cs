using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.Dtos.Procision
{
    public class LotRowModel : IFullRowModel
    {
        /// <summary>
        /// Computed from the fixed Lot domain type and excluded from Newtonsoft serialization, so
        /// only stored columns appear in serialized output.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType DomainType { get => BestmixDomainType.Lot; }

        [JsonIgnore]
        public string DomainTypeName { get => DomainType.Name; }

        public int Id { get; set; }
        public byte[] Timestamp { get; set; }
        public DateTime CreatedOn { get; set; }
        public string CreatedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public string ModifiedBy { get; set; }
        public string Code { get; set; }
        public string DescriptionJson { get; set; }
        public string ExtendedDescriptionJson { get; set; }
        public int FolderId { get; set; }
        public int? SiteId { get; set; }
        public int? StatusId { get; set; }
        public int LinkedMaterialId { get; set; }
        public int? LotPackagingId { get; set; }
        /// <summary>
        /// Raw JSON text parsed into an AnalysisValueCollection for Lot.Analysis.
        /// </summary>
        public string AnalysisValuesJson { get; set; }
        public string Memo { get; set; }
        public int? TemplateId { get; set; }
        public int? Version { get; set; }
        public double? AveragePackagingWeight { get; set; }
        public string AddressType { get; set; }
        public string AddressNumber { get; set; }
        public string InternalReference { get; set; }
        public string ExternalReference { get; set; }
        public DateTime? IntakeDate { get; set; }
        public DateTime? ShelflifeDate { get; set; }
        public DateTime? Available { get; set; }
        public double? Price { get; set; }
        public string StorageBin { get; set; }
        public string StorageLocation { get; set; }
        public string ArticleType { get; set; }
        public double? DryMatterValue { get; set; }
        public int? CurrencyId { get; set; }
        public int? ProductMasterId { get; set; }
        public string LinkedMaterialTypeName { get; set; }
        public double? AvailableQuantity { get; set; }
        public double? AllocatedQuantity { get; set; }
        public bool IsArchived { get; set; }
        public bool Imported { get; set; }
        public double? ExportedQuantity { get; set; }
        public int? NutrientToleranceTableId { get; set; }
        public int? StorageBinId { get; set; }
        public double? FunnelQuantity { get; set; }
        public int? FunnelOrder { get; set; }

        /// <summary>
        /// Copies the row into a new Lot and returns it; the row itself is not changed.
        /// </summary>
        public Lot ToDomainObject()
        {
            // Ts is the first eight timestamp bytes read as a long in the machine's byte order and
            // then turned into a string; for example, bytes 1,0,0,0,0,0,0,0 on a little-endian
            // machine give "1". TemplateId is unwrapped with .Value, and the three JSON columns
            // are parsed while the object is being built.
            Lot lot = new Lot
            {
                Id = Id,
                Code = Code,
                Ts = BitConverter.ToInt64(Timestamp, 0).ToString(),
                Description = DescriptionJson.FromDbJson<Norrorel.Framework.Blobs.MultiLanguageText>(),
                ExtendedDescription = ExtendedDescriptionJson.FromDbJson<Norrorel.Framework.Blobs.MultiLanguageText>(),
                CreatedOn = CreatedOn,
                CreatedBy = CreatedBy,
                ModifiedOn = ModifiedOn,
                ModifiedBy = ModifiedBy,
                FolderId = FolderId,
                TemplateId = TemplateId.Value,
                SiteId = SiteId,
                LinkedMaterialId = LinkedMaterialId,
                LinkedMaterialTypeName = LinkedMaterialTypeName,
                ProductMasterId = ProductMasterId,
                StatusId = StatusId,
                NutrientToleranceTableId = NutrientToleranceTableId,
                LotPackagingId = LotPackagingId,
                CurrencyId = CurrencyId,
                Memo = Memo,
                Analysis = AnalysisValuesJson.FromDbJson<AnalysisValueCollection>(),
                AveragePackagingWeight = AveragePackagingWeight,
                Version = Version,
                AddressType = AddressType,
                AddressNumber = AddressNumber,
                InternalReference = InternalReference,
                ExternalReference = ExternalReference,
                IntakeDate = IntakeDate,
                Available = Available,
                ShelflifeDate = ShelflifeDate,
                AvailableQuantity = AvailableQuantity,
                AllocatedQuantity = AllocatedQuantity,
                ExportedQuantity = ExportedQuantity,
                FunnelQuantity = FunnelQuantity,
                FunnelOrder = FunnelOrder,
                IsArchived = IsArchived,
                Imported = Imported,
                Price = Price,
                ArticleType = ArticleType,
                StorageLocation = StorageLocation,
                DryMatterValue = DryMatterValue,
                StorageBinId = StorageBinId
            };
            // The caller gets a fresh instance on each call, so changes to it never reach this
            // row.
            return lot;
        }
    }
}
