/*
 * Holds the product-level values of a label in stored raw form and copies them to and from
 * LabelProductData. The values are identity, descriptions, weights, prices, validity dates,
 * version data, packaging set and declaration. The two mappers copy the same fields in both
 * directions. A field missing from either mapper is dropped on the round trip. A null input on
 * either side gives a default object instead of null.
 */
using Norrorel.Framework.Blobs;
using Bestmix.Domain.Blobs.Labels;

namespace Bestmix.Domain.Dtos.Labeling.RawData;

public class RawProductData
{
    /// <summary>
    /// Stored under Id here, but read from and written to LabelProductData.ProductId.
    /// </summary>
    public int Id { get; set; }
    public string Code { get; set; }
    public LabelLocaleValues Description { get; set; }
    public LabelLocaleValues ExtendedDescription { get; set; }
    public double? BatchWeight { get; set; }
    public double? InclusionRate { get; set; }
    public double? InclusionRateOnDM { get; set; }
    public double? TotalBatch { get; set; }
    public double? TotalPrice { get; set; }
    /// <summary>
    /// The two price figures below are kept as strings exactly as LabelProductData supplies them,
    /// not as numbers like TotalPrice.
    /// </summary>
    public string TotalPricePerPriceWeightUnit { get; set; }
    public string TotalReferenceNutrientPrice { get; set; }
    public double? TotalWeight { get; set; }
    public DateTime? ValidFrom { get; set; }
    public DateTime? ValidTill { get; set; }
    public string UniqueFormulaIdentifier { get; set; }
    public string TenantName { get; set; }
    /// <summary>
    /// Version and RecipeVersion are plain ints, so a null or default source gives 0.
    /// </summary>
    public int Version { get; set; }
    public LabelLocaleValues PackagingSetDescription { get; set; }
    public double? PackagingSetProductWeight { get; set; }
    public LabelLocaleValues PackagingSetWeightUnitDescription { get; set; }
    public LabelLocaleValues VersionInformation { get; set; }
    public int RecipeVersion { get; set; }
    public LabelLocaleValues RecipeVersionInformation { get; set; }
    public bool SavedAsRecipeLabel { get; set; }
    public LabelDeclaration LabelDeclaration { get; set; }
    public LabelPrintSettings PrintSettings { get; set; }

    /// <summary>
    /// A null labelData gives an empty raw object: Id, Version and RecipeVersion are 0,
    /// SavedAsRecipeLabel is false, and every nullable or reference field is null.
    /// </summary>
    public static RawProductData MapFromLabelData(LabelProductData labelData)
    {
        var rawProductData = new RawProductData();

        if (labelData == null)
        {
            return rawProductData;
        }

        rawProductData.BatchWeight = labelData.BatchWeight;
        rawProductData.Code = labelData.Code;
        rawProductData.Description = labelData.Description;
        // The only renamed field in this mapping: ProductId becomes Id, and the reverse mapper
        // turns it back.
        rawProductData.Id = labelData.ProductId;
        rawProductData.ExtendedDescription = labelData.ExtendedDescription;
        rawProductData.InclusionRate = labelData.InclusionRate;
        rawProductData.InclusionRateOnDM = labelData.InclusionRateOnDM;
        rawProductData.TenantName = labelData.TenantName;
        rawProductData.TotalBatch = labelData.TotalBatch;
        rawProductData.TotalPrice = labelData.TotalPrice;
        rawProductData.TotalWeight = labelData.TotalWeight;
        rawProductData.TotalReferenceNutrientPrice = labelData.TotalReferenceNutrientPrice;
        rawProductData.TotalPricePerPriceWeightUnit = labelData.TotalPricePerPriceWeightUnit;
        rawProductData.Version = labelData.Version;
        rawProductData.VersionInformation = labelData.VersionInformation;
        rawProductData.RecipeVersion = labelData.RecipeVersion;
        rawProductData.RecipeVersionInformation = labelData.RecipeVersionInformation;
        rawProductData.ValidFrom = labelData.ValidFrom;
        rawProductData.ValidTill = labelData.ValidTill;
        rawProductData.UniqueFormulaIdentifier = labelData.UniqueFormulaIdentifier;
        // LabelDeclaration and PrintSettings are stored by reference, so changes to them after
        // mapping also show in the raw object.
        rawProductData.LabelDeclaration = labelData.LabelDeclaration;
        rawProductData.PrintSettings = labelData.PrintSettings;
        rawProductData.SavedAsRecipeLabel = labelData.SavedAsRecipeLabel;

        // The packaging set fields are copied in both directions like the rest.
        // PackagingSetProductWeight stays null when the source has none.
        rawProductData.PackagingSetDescription = labelData.PackagingSetDescription;
        rawProductData.PackagingSetProductWeight = labelData.PackagingSetProductWeight;
        rawProductData.PackagingSetWeightUnitDescription = labelData.PackagingSetWeightUnitDescription;

        return rawProductData;
    }

    /// <summary>
    /// A null rawData gives a fresh LabelProductData. Otherwise each field set by MapFromLabelData
    /// is copied back, so a round trip keeps every mapped value.
    /// </summary>
    public static LabelProductData MapToLabelData(RawProductData rawData)
    {
        var labelData = new LabelProductData();
        if (rawData == null)
        {
            return labelData;
        }

        labelData.BatchWeight = rawData.BatchWeight;
        labelData.Code = rawData.Code;
        labelData.Description = rawData.Description;
        // Restores the rename made in MapFromLabelData: the stored Id goes back into ProductId.
        labelData.ProductId = rawData.Id;
        labelData.ExtendedDescription = rawData.ExtendedDescription;
        labelData.InclusionRate = rawData.InclusionRate;
        labelData.InclusionRateOnDM = rawData.InclusionRateOnDM;
        labelData.TenantName = rawData.TenantName;
        labelData.TotalBatch = rawData.TotalBatch;
        labelData.TotalPrice = rawData.TotalPrice;
        labelData.TotalWeight = rawData.TotalWeight;
        labelData.TotalReferenceNutrientPrice = rawData.TotalReferenceNutrientPrice;
        labelData.TotalPricePerPriceWeightUnit = rawData.TotalPricePerPriceWeightUnit;
        labelData.Version = rawData.Version;
        labelData.VersionInformation = rawData.VersionInformation;
        labelData.RecipeVersion = rawData.RecipeVersion;
        labelData.RecipeVersionInformation = rawData.RecipeVersionInformation;
        labelData.ValidFrom = rawData.ValidFrom;
        labelData.ValidTill = rawData.ValidTill;
        labelData.UniqueFormulaIdentifier = rawData.UniqueFormulaIdentifier;
        labelData.LabelDeclaration = rawData.LabelDeclaration;
        labelData.PrintSettings = rawData.PrintSettings;
        labelData.SavedAsRecipeLabel = rawData.SavedAsRecipeLabel;
        labelData.PackagingSetDescription = rawData.PackagingSetDescription;
        labelData.PackagingSetProductWeight = rawData.PackagingSetProductWeight;
        labelData.PackagingSetWeightUnitDescription = rawData.PackagingSetWeightUnitDescription;

        return labelData;
    }
}
