namespace Bestmix.Domain.Dtos.Procision;

using System;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Procision;
using Newtonsoft.Json;

/// <summary>
/// Each property maps to one column. Names ending in Json hold serialized text that FromDbJson
/// turns into the matching domain type.
/// </summary>
public class ProductionOrderRowModel : IProductionOrderRow
{
    public int Id { get; set; }

    /// <summary>
    /// Row version as read from the database, carried into the domain object unchanged.
    /// </summary>
    public string Ts { get; set; }

    public DateTime CreatedOn { get; set; }

    public string CreatedBy { get; set; }

    public DateTime ModifiedOn { get; set; }

    public string ModifiedBy { get; set; }

    public string? Code { get; set; }

    /// <summary>
    /// JSON of a multi-language text, read back as MultiLanguageText.
    /// </summary>
    public string? DescriptionJson { get; set; }

    public string? ExtendedDescriptionJson { get; set; }

    public int FolderId { get; set; }

    public string? DomainSubTypeName { get; set; }

    public string? Memo { get; set; }

    public int PONumber { get; set; }

    public int ProductMasterId { get; set; }

    public int SiteId { get; set; }

    public int CustomerId { get; set; }

    public int ProductId { get; set; }

    public bool IsInclude { get; set; }

    public int? IngredientPricelistId { get; set; }

    public int? ProductionLineId { get; set; }

    public DateTime? ProductionDate { get; set; }

    public int? NrOfBatches { get; set; }

    public int? Duration { get; set; }

    public string? InternalReference { get; set; }

    public int TemplateId { get; set; }

    public string? ProductionOrderIncludeCompositionJson { get; set; }

    /// <summary>
    /// JsonIgnore keeps this typed collection out of Newtonsoft.Json when the row itself is
    /// serialized, so the composition travels only once, as the JSON string above.
    /// </summary>
    [JsonIgnore]
    public CompositionValueCollection ProductionOrderIncludeComposition { get; set; }

    public string? ProductionOrderLotCompositionJson { get; set; }

    [JsonIgnore]
    public CompositionValueCollection ProductionOrderLotComposition { get; set; }

    public string? ProductionOrderLotConstraintsJson { get; set; }

    /// <summary>
    /// Ignored for the same reason as the compositions: the lot constraints are carried only by
    /// their JSON string when the row is serialized.
    /// </summary>
    [JsonIgnore]
    public MaterialConstraintCollection ProductionOrderLotConstraints { get; set; }

    public string? ProductionOrderMaterialConstraintsJson { get; set; }

    [JsonIgnore]
    public MaterialConstraintCollection ProductionOrderMaterialConstraints { get; set; }

    public string? ProductionOrderAddedMaterialConstraintsJson { get; set; }

    [JsonIgnore]
    public MaterialConstraintCollection ProductionOrderAddedMaterialConstraints { get; set; }

    public string? ProductionOrderAnalysisJson { get; set; }

    public string? ProductionOrderLotOverlayAnalysisJson { get; set; }

    public string? ProductionOrderNutrientConstraintsJson { get; set; }

    public string? ProductionOrderOptimizationInfosJson { get; set; }

    public string? ProductionOrderMaterialInternalConstraintsJson { get; set; }

    public string? ProductionOrderMaterialExternalConstraintsJson { get; set; }

    public string? ProductionOrderConsolidatedMaterialConstraintsJson { get; set; }

    public string? ProductionOrderListIngredientsSettingsJson { get; set; }

    public string? ProductionOrderRecipeDeclarationSettingsJson { get; set; }

    /// <summary>
    /// Null means not approved. IsApproved below is computed from this value, so setting or
    /// clearing ApprovedOn is the only way the row's approval changes.
    /// </summary>
    public DateTime? ApprovedOn { get; set; }

    /// <summary>
    /// Derived, not stored: an order counts as approved exactly when ApprovedOn has a value.
    /// </summary>
    [JsonIgnore]
    public bool IsApproved => this.ApprovedOn.HasValue;

    public string? ApprovedBy { get; set; }

    public bool WithRejectedMaterials { get; set; }

    /// <summary>
    /// Unlike IsApproved, this flag is stored. It is copied straight into the ProductionOrder,
    /// where the project's shared state checks it together with IsApproved to build its approved or
    /// archived id list.
    /// </summary>
    public bool IsArchived { get; set; }

    /// <summary>
    /// Stored as plain text and copied as is, like OptimizationTypeName below. No conversion to an
    /// enum happens in this class.
    /// </summary>
    public string? OptimizationStatusName { get; set; }

    public bool IsExported { get; set; }

    public int? Sequence { get; set; }

    public string? ParameterValuesJson { get; set; }

    /// <summary>
    /// Unlike the other typed collections this one has no JsonIgnore, so it goes through
    /// Newtonsoft.Json next to ParameterValuesJson.
    /// </summary>
    public ParameterValueCollection ParameterValues { get; set; }

    /// <summary>
    /// The quantities are nullable. Null means no value and passes through to the domain object
    /// unchanged, and none of them is derived from another here.
    /// </summary>
    public double? BasalQuantity { get; set; }

    public double? IngoingQuantity { get; set; }

    public double? Quantity { get; set; }

    public string? OptimizationTypeName { get; set; }

    public double? AllowedDeviation { get; set; }

    public string? ReasonForChange { get; set; }

    public int? CurrencyId { get; set; }

    public double? TotalPrice { get; set; }

    public double? TotalPriceOnProduct { get; set; }

    public double? ProductPriceOnProduct { get; set; }

    /// <summary>
    /// Builds a new ProductionOrder from this row; every JSON column is parsed by FromDbJson on
    /// each call, so repeated calls give separate objects.
    /// </summary>
    public ProductionOrder ToDomainObject()
    {
        // Scalar fields are copied by value. Each JSON-backed property is parsed from its own
        // column, so changing one Json string only affects the property it maps to.
        return new ProductionOrder
        {
            Id = this.Id,
            Code = this.Code,
            FolderId = this.FolderId,
            Description = this.DescriptionJson.FromDbJson<MultiLanguageText>(),
            ExtendedDescription = this.ExtendedDescriptionJson.FromDbJson<MultiLanguageText>(),
            Ts = this.Ts,
            CreatedOn = this.CreatedOn,
            CreatedBy = this.CreatedBy,
            ModifiedOn = this.ModifiedOn,
            ModifiedBy = this.ModifiedBy,
            TemplateId = this.TemplateId,
            DomainSubTypeName = this.DomainSubTypeName,

            PONumber = this.PONumber,
            ProductMasterId = this.ProductMasterId,
            SiteId = this.SiteId,
            ProductId = this.ProductId,
            IsInclude = this.IsInclude,
            ApprovedOn = this.ApprovedOn,
            ApprovedBy = this.ApprovedBy,
            WithRejectedMaterials = this.WithRejectedMaterials,
            Memo = this.Memo,
            IngredientPricelistId = this.IngredientPricelistId,
            ProductionLineId = this.ProductionLineId,
            ParameterValues = this.ParameterValuesJson.FromDbJson<ParameterValueCollection>(),

            ProductionOrderAnalysis = this.ProductionOrderAnalysisJson.FromDbJson<AnalysisValueCollection>(),
            ProductionOrderLotOverlayAnalysis = this.ProductionOrderLotOverlayAnalysisJson.FromDbJson<ProductionOrderLotOverlayAnalysisCollection>(),
            ProductionOrderIncludeComposition = this.ProductionOrderIncludeCompositionJson.FromDbJson<CompositionValueCollection>(),
            ProductionOrderLotComposition = this.ProductionOrderLotCompositionJson.FromDbJson<CompositionValueCollection>(),
            ProductionOrderLotConstraints = this.ProductionOrderLotConstraintsJson.FromDbJson<MaterialConstraintCollection>(),
            ProductionOrderMaterialConstraints = this.ProductionOrderMaterialConstraintsJson.FromDbJson<MaterialConstraintCollection>(),
            ProductionOrderAddedMaterialConstraints = this.ProductionOrderAddedMaterialConstraintsJson.FromDbJson<MaterialConstraintCollection>(),
            ProductionOrderNutrientConstraints = this.ProductionOrderNutrientConstraintsJson.FromDbJson<NutrientConstraintCollection>(),
            ProductionOrderOptimizationInfos = this.ProductionOrderOptimizationInfosJson.FromDbJson<ProductionOrderOptimizationInfoCollection>(),
            ProductionOrderExternalMaterialConstraints = this.ProductionOrderMaterialExternalConstraintsJson.FromDbJson<ExternalMaterialConstraintCollection>(),
            ProductionOrderInternalMaterialConstraints = this.ProductionOrderMaterialInternalConstraintsJson.FromDbJson<InternalMaterialConstraintCollection>(),
            ProductionOrderConsolidatedMaterialConstraints = this.ProductionOrderConsolidatedMaterialConstraintsJson.FromDbJson<ConsolidatedMaterialConstraintCollection>(),
            ProductionOrderListIngredientsSettings = this.ProductionOrderListIngredientsSettingsJson.FromDbJson<ListIngredientsSettings>(),
            ProductionOrderRecipeDeclarationSettings = this.ProductionOrderRecipeDeclarationSettingsJson.FromDbJson<RecipeDeclarationSettings>(),

            ProductionDate = this.ProductionDate,
            BasalQuantity = this.BasalQuantity,
            IngoingQuantity = this.IngoingQuantity,
            Quantity = this.Quantity,
            NrOfBatches = this.NrOfBatches,
            Duration = this.Duration,
            InternalReference = this.InternalReference,
            IsArchived = this.IsArchived,
            IsExported = this.IsExported,
            Sequence = this.Sequence,
            OptimizationTypeName = this.OptimizationTypeName,
            OptimizationStatusName = this.OptimizationStatusName,
            AllowedDeviation = this.AllowedDeviation,
            ReasonForChange = this.ReasonForChange,
            CurrencyId = this.CurrencyId,
            TotalPrice = this.TotalPrice,
            TotalPriceOnProduct = this.TotalPriceOnProduct,
            ProductPriceOnProduct = this.ProductPriceOnProduct,
        };
    }
}
