/*
 * Holds one production order row as read from storage and converts it into a
 * ProductionOrderRowModel. Most columns are copied across unchanged. Five JSON columns are handed
 * over both as raw text and as parsed collections, while the other JSON columns travel on as text
 * only. The byte timestamp becomes a numeric string, and two nullable columns are flattened to
 * plain values. ToRowModel is the only conversion, and it reads the row without changing it.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;
using System;
using System.Text.Json;
using JsonExtensions = Norrorel.Framework.Extensions.JsonExtensions;

namespace Bestmix.Domain.Dtos.Procision
{
    public class ProductionOrderDbRowModel : IFullRowModel
    {
        /// <summary>
        /// JsonIgnore resolves to the Newtonsoft attribute here. That attribute lives in
        /// Newtonsoft.Json, while the System.Text.Json version sits in a sub-namespace that is not
        /// imported, so both computed type properties stay out of Newtonsoft output.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType DomainType { get => BestmixDomainType.ProductionOrder; }

        [JsonIgnore]
        public string DomainTypeName { get => DomainType.Name; }

        public int Id { get; set; }
        /// <summary>
        /// Must hold at least eight bytes; ToRowModel reads the first eight in the machine's byte
        /// order as a long and stores its decimal string as Ts.
        /// </summary>
        public byte[] Timestamp { get; set; }
        public DateTime CreatedOn { get; set; }
        public string CreatedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public string ModifiedBy { get; set; }
        public string DescriptionJson { get; set; }
        public string ExtendedDescriptionJson { get; set; }
        public string Code { get; set; }
        public int FolderId { get; set; }
        public string DomainSubTypeName { get; set; }
        public string Memo { get; set; }
        public int TemplateId { get; set; }
        public int PONumber { get; set; }
        public int ProductMasterId { get; set; }
        /// <summary>
        /// Nullable in storage, but ToRowModel passes it on with GetValueOrDefault, so a missing
        /// product id arrives as 0.
        /// </summary>
        public int? ProductId { get; set; }
        public bool IsInclude { get; set; }
        public int? IngredientPricelistId { get; set; }
        public int? ProductionLineId { get; set; }
        public DateTime? ProductionDate { get; set; }
        public double? Quantity { get; set; }
        public int? NrOfBatches { get; set; }
        public int? Duration { get; set; }
        public string InternalReference { get; set; }
        public int SiteId { get; set; }
        public int CustomerId { get; set; }
        public string ProductionOrderAnalysisJson { get; set; }
        public string ProductionOrderLotOverlayAnalysisJson { get; set; }
        /// <summary>
        /// The include composition, lot composition, lot constraints, material constraints and
        /// added material constraints columns are each parsed into a collection during conversion,
        /// and their raw text is also kept. Analysis, overlay analysis, nutrient constraints and
        /// optimization infos are passed on as text only.
        /// </summary>
        public string ProductionOrderIncludeCompositionJson { get; set; }
        public string ProductionOrderLotCompositionJson { get; set; }
        public string ProductionOrderMaterialConstraintsJson { get; set; }
        public string ProductionOrderNutrientConstraintsJson { get; set; }
        public string ProductionOrderLotConstraintsJson { get; set; }
        public string ProductionOrderOptimizationInfosJson { get; set; }
        public string ApprovedBy { get; set; }
        public DateTime? ApprovedOn { get; set; }
        /// <summary>
        /// Flattened with GetValueOrDefault during conversion, so null becomes false and the row
        /// model cannot tell "not set" apart from false.
        /// </summary>
        public bool? WithRejectedMaterials { get; set; }
        public bool IsArchived { get; set; }
        public string OptimizationStatusName { get; set; }
        public bool IsExported { get; set; }
        public int? Sequence { get; set; }
        public string ParameterValuesJson { get; set; }
        public double? BasalQuantity { get; set; }
        public double? IngoingQuantity { get; set; }
        /// <summary>
        /// Another constraints column that ToRowModel both parses and copies as text.
        /// </summary>
        public string ProductionOrderAddedMaterialConstraintsJson { get; set; }
        public string OptimizationTypeName { get; set; }
        public double? AllowedDeviation { get; set; }
        /// <summary>
        /// The internal, external and consolidated material constraints, list ingredient settings
        /// and recipe declaration settings columns all pass on as raw text only.
        /// </summary>
        public string ProductionOrderMaterialInternalConstraintsJson { get; set; }
        public string ProductionOrderMaterialExternalConstraintsJson { get; set; }
        public string ProductionOrderConsolidatedMaterialConstraintsJson { get; set; }
        public string ProductionOrderListIngredientsSettingsJson { get; set; }
        public string ProductionOrderRecipeDeclarationSettingsJson { get; set; }
        public string ReasonForChange { get; set; }

        /// <summary>
        /// The currency and price columns are copied to the row model with their nulls kept.
        /// </summary>
        public int? CurrencyId { get; set; }
        public double? TotalPrice { get; set; }
        public double? TotalPriceOnProduct { get; set; }
        public double? ProductPriceOnProduct { get; set; }

        /// <summary>
        /// Builds a new row model in one initializer. A null or too-short Timestamp throws there,
        /// and every JSON column that is parsed is parsed immediately, so a parse failure aborts
        /// the whole conversion.
        /// </summary>
        public ProductionOrderRowModel ToRowModel()
        {
            // For example, ProductId null gives ProductId 0 and WithRejectedMaterials null gives
            // false, while nullable columns such as Quantity, Sequence and TotalPrice keep null.
            return new ProductionOrderRowModel
            {
                Id = Id,
                Ts = BitConverter.ToInt64(Timestamp, 0).ToString(),
                CreatedOn = CreatedOn,
                CreatedBy = CreatedBy,
                ModifiedOn = ModifiedOn,
                ModifiedBy = ModifiedBy,
                Code = Code,
                DescriptionJson = DescriptionJson,
                ExtendedDescriptionJson = ExtendedDescriptionJson,
                FolderId = FolderId,
                DomainSubTypeName = DomainSubTypeName,
                Memo = Memo,
                TemplateId = TemplateId,
                PONumber = PONumber,
                ProductMasterId = ProductMasterId,
                SiteId = SiteId,
                CustomerId = CustomerId,
                ProductId = ProductId.GetValueOrDefault(),
                IsInclude = IsInclude,
                IngredientPricelistId = IngredientPricelistId,
                ProductionLineId = ProductionLineId,
                ProductionDate = ProductionDate,
                Quantity = Quantity,
                BasalQuantity = BasalQuantity,
                IngoingQuantity = IngoingQuantity,
                NrOfBatches = NrOfBatches,
                Duration = Duration,
                InternalReference = InternalReference,
                ParameterValuesJson = ParameterValuesJson,
                ProductionOrderIncludeCompositionJson = ProductionOrderIncludeCompositionJson,
                ProductionOrderIncludeComposition = JsonExtensions.FromDbJson<CompositionValueCollection>(ProductionOrderIncludeCompositionJson),
                ProductionOrderLotCompositionJson = ProductionOrderLotCompositionJson,
                ProductionOrderLotComposition = JsonExtensions.FromDbJson<CompositionValueCollection>(ProductionOrderLotCompositionJson),
                ProductionOrderLotConstraintsJson = ProductionOrderLotConstraintsJson,
                ProductionOrderLotConstraints = JsonExtensions.FromDbJson<MaterialConstraintCollection>(ProductionOrderLotConstraintsJson),
                ProductionOrderMaterialConstraintsJson = ProductionOrderMaterialConstraintsJson,
                ProductionOrderMaterialConstraints = JsonExtensions.FromDbJson<MaterialConstraintCollection>(ProductionOrderMaterialConstraintsJson),
                ProductionOrderAddedMaterialConstraintsJson = ProductionOrderAddedMaterialConstraintsJson,
                ProductionOrderAddedMaterialConstraints = JsonExtensions.FromDbJson<MaterialConstraintCollection>(ProductionOrderAddedMaterialConstraintsJson),
                ProductionOrderAnalysisJson = ProductionOrderAnalysisJson,
                ProductionOrderLotOverlayAnalysisJson = ProductionOrderLotOverlayAnalysisJson,
                ProductionOrderNutrientConstraintsJson = ProductionOrderNutrientConstraintsJson,
                ProductionOrderOptimizationInfosJson = ProductionOrderOptimizationInfosJson,
                ProductionOrderMaterialInternalConstraintsJson = ProductionOrderMaterialInternalConstraintsJson,
                ProductionOrderMaterialExternalConstraintsJson = ProductionOrderMaterialExternalConstraintsJson,
                ProductionOrderConsolidatedMaterialConstraintsJson = ProductionOrderConsolidatedMaterialConstraintsJson,
                ProductionOrderListIngredientsSettingsJson = ProductionOrderListIngredientsSettingsJson,
                ProductionOrderRecipeDeclarationSettingsJson = ProductionOrderRecipeDeclarationSettingsJson,
                ApprovedBy = ApprovedBy,
                ApprovedOn = ApprovedOn,
                WithRejectedMaterials = WithRejectedMaterials.GetValueOrDefault(),
                IsArchived = IsArchived,
                IsExported = IsExported,
                OptimizationStatusName = OptimizationStatusName,
                OptimizationTypeName = OptimizationTypeName,
                Sequence = Sequence,
                AllowedDeviation = AllowedDeviation,
                ReasonForChange = ReasonForChange,
                CurrencyId = CurrencyId,
                TotalPrice = TotalPrice,
                TotalPriceOnProduct = TotalPriceOnProduct,
                ProductPriceOnProduct = ProductPriceOnProduct
            };
        }
    }
}
