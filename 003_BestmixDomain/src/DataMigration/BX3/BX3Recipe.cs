using System;
using System.Collections.Generic;
using Bestmix.Domain.DataMigration.Helpers;
using static Bestmix.Domain.DataMigration.Helpers.SqlDataReaderHelper;

namespace Bestmix.Domain.DataMigration.BX3;

#region data migration descriptions

/// <summary>
/// Recipe.
/// </summary>
public class BX3Recipe : IDataMigrationItem, IDataMigrationMappingMaster
{
    /// <inheritdoc />
    public string DomainKey { get; set; } = null!;

    /// <summary>
    /// Gets or sets the ID.
    /// </summary>
    public long Id { get; set; }

    /// <summary>
    /// Gets or sets the Code.
    /// </summary>
    public string? Code { get; set; }
    
    /// <summary>
    /// Gets or sets the descriptions.
    /// </summary>
    public List<BX3Description> Descriptions { get; set; } = new();
    
    /// <summary>
    /// Gets or sets the nutrient constraints.
    /// </summary>
    public List<BX3RecipeNutrientConstraint> NutrientConstraints { get; set; } = new();
    
    /// <summary>
    /// Gets or sets the material constraints.
    /// </summary>
    public List<BX3RecipeMaterialConstraint> MaterialConstraints { get; set; } = new();
    
    /// <summary>
    /// Gets or sets the internal material constraints.
    /// </summary>
    public List<BX3InternalMaterialConstraint> InternalMaterialConstraints { get; set; } = new();
    
    /// <summary>
    /// Gets or sets the parameters.
    /// </summary>
    public List<BX3ParameterValues> ParameterValues { get; set; } = new();
    
    /// <summary>
    /// Gets or sets the library values.
    /// </summary>
    public List<BX3ExtraInformationValues> LibraryValues { get; set; } = new();
    
    /// <summary>
    /// Gets or sets the library fieldlist values.
    /// </summary>
    public List<BX3ParameterValues> LibraryFieldListValues { get; set; } = new();
    
    /// <summary>
    /// Gets or sets the measure values.
    /// </summary>
    public List<BX3MeasureValue> MeasureValues { get; set; } = new();
    
    /// <summary>
    /// Gets or sets the declaration ingredient values.
    /// </summary>
    public List<BX3RecipeDeclarationValue> DeclarationIngredientValues { get; set; } = new();
    
    /// <summary>
    /// Gets or sets the allergen values.
    /// </summary>
    public List<BX3AllergenValue> AllergenValues { get; set; } = new();
    
    /// <summary>
    /// Gets or sets the claim values.
    /// </summary>
    public List<BX3ClaimValue> ClaimValues { get; set; } = new();
    
    /// <summary>
    /// Gets or sets the attachments.
    /// </summary>
    public List<BX3Attachment> Attachments { get; set; } = new();
    
    /// <summary>
    /// Gets or sets the serving values.
    /// </summary>
    public List<BX3Code> ServingValues { get; set; } = new();
    
    /// <summary>
    /// Gets or sets the created by.
    /// </summary>
    public string? CreatedBy { get; set; }
    
    /// <summary>
    /// Gets or sets the created on.
    /// </summary>
    public DateTime CreatedOn { get; set; }
    
    /// <summary>
    /// Gets or sets the modified by.
    /// </summary>
    public string? ModifiedBy { get; set; }
    
    /// <summary>
    /// Gets or sets the modified on.
    /// </summary>
    public DateTime ModifiedOn { get; set; }
    
    /// <summary>
    /// Gets or sets the group code.
    /// </summary>
    public string? GroupCode { get; set; }
    
    /// <summary>
    /// Gets or sets the company code.
    /// </summary>
    public string? CompanyCode { get; set; }
    
    /// <summary>
    /// Gets or sets the plant code.
    /// </summary>
    public string? PlantCode { get; set; }
    
    /// <summary>
    /// Gets or sets the version.
    /// </summary>
    public int Version { get; set; }
    
    /// <summary>
    /// Gets or sets the ingredient pricelist code.
    /// </summary>
    public string? IngredientPricelistCode { get; set; }
    
    /// <summary>
    /// Gets or sets the ingredient pricelist company code.
    /// </summary>
    public string? IngredientPricelistCompanyCode { get; set; }
    
    /// <summary>
    /// Gets or sets the batch weight.
    /// </summary>
    public double? BatchWeight { get; set; }
    
    /// <summary>
    /// Gets or sets the reference nutrient code.
    /// </summary>
    public string? ReferenceNutrientCode { get; set; }
    
    /// <summary>
    /// Gets or sets the reference nutrient value.
    /// </summary>
    public double? ReferenceNutrientValue { get; set; }
    
    /// <summary>
    /// Gets or sets the memo.
    /// </summary>
    public string? Memo { get; set; }
    
    /// <summary>
    /// Gets or sets the currency code.
    /// </summary>
    public string? CurrencyCode { get; set; }
    
    /// <summary>
    /// Gets or sets the production cost.
    /// </summary>
    public double? ProductionCost { get; set; }
    
    /// <summary>
    /// Gets or sets the save as code.
    /// </summary>
    public string? SaveAsCode { get; set; }
    
    /// <summary>
    /// Gets or sets the save as company code.
    /// </summary>
    public string? SaveAsCompanyCode { get; set; }
    
    /// <summary>
    /// Gets or sets the evaporation.
    /// </summary>
    public double? Evaporation { get; set; }
    
    /// <summary>
    /// Gets or sets the evaporation till.
    /// </summary>
    public double? EvaporationTill { get; set; }
    
    /// <summary>
    /// Gets or sets the physical state.
    /// </summary>
    public short PhysicalState { get; set; }
    
    /// <summary>
    /// Gets or sets the article code.
    /// </summary>
    public string? ArticleCode { get; set; }
    
    /// <summary>
    /// Gets or sets the evaporation factor.
    /// </summary>
    public double? EvaporationFactor { get; set; }
    
    /// <summary>
    /// Gets or sets the end weight.
    /// </summary>
    public double? EndWeight { get; set; }
    
    /// <summary>
    /// Gets or sets the rec identifier.
    /// </summary>
    public string? RecIdentifier { get; set; }
    
    /// <summary>
    /// Gets or sets the active version.
    /// </summary>
    public int? ActiveVersion { get; set; }
    
    /// <summary>
    /// Gets or sets the level.
    /// </summary>
    public int? Level { get; set; }
    
    /// <summary>
    /// Gets or sets the production line code.
    /// </summary>
    public string? ProductionLineCode { get; set; }
    
    /// <summary>
    /// Gets or sets the scrap.
    /// </summary>
    public double? Scrap { get; set; }
    
    /// <summary>
    /// Gets or sets the consumption size.
    /// </summary>
    public double? ConsumptionSize { get; set; }

    /// <inheritdoc />
    public void ReadData(System.Data.IDataReader reader)
    {
        // Every value is read by column position, so this method depends on the exact column order
        // of the query that feeds it. Inserting or reordering a column in that query shifts every
        // later field without any compile-time error. ReadData fills only the scalar fields. The
        // lists keep their initial empty values, and DomainKey is not assigned here.
        this.Id = System.Convert.ToInt64(reader[0]);
        this.Code = reader.GetCode(1);
        this.CreatedBy = reader.GetStringWithNullCheck(2);
        // GetDateTime throws on a null column, so CreatedOn and ModifiedOn require non-null audit
        // dates in the source rows.
        this.CreatedOn = reader.GetDateTime(3);
        this.ModifiedBy = reader.GetStringWithNullCheck(4);
        this.ModifiedOn = reader.GetDateTime(5);
        this.GroupCode = reader.GetCode(6);
        // Plant comes before company here, the reverse of the property order, because the indexes
        // follow the query's column order.
        this.PlantCode = reader.GetCode(7);
        this.CompanyCode = reader.GetCode(8);
        // GetInt32 needs a non-null column whose type is exactly a 32-bit integer. A null version
        // or a column of another type throws instead of being converted.
        this.Version = reader.GetInt32(9);
        this.IngredientPricelistCode = reader.GetCode(10);
        this.IngredientPricelistCompanyCode = reader.GetCode(11);
        this.BatchWeight = reader.GetDoubleWithNullCheck(12);
        this.ReferenceNutrientCode = reader.GetCode(13);
        this.ReferenceNutrientValue = reader.GetDoubleWithNullCheck(14);
        this.Memo = reader.GetStringWithNullCheck(15);
        this.CurrencyCode = reader.GetCode(16);
        this.ProductionCost = reader.GetDoubleWithNullCheck(17);
        this.SaveAsCode = reader.GetCode(18);
        this.SaveAsCompanyCode = reader.GetCode(19);
        this.Evaporation = reader.GetDoubleWithNullCheck(20);
        this.EvaporationTill = reader.GetDoubleWithNullCheck(21);
        // The column holds a byte that is widened to short. A null state becomes 0, so a missing
        // value cannot be told apart from a stored 0 after reading.
        this.PhysicalState = reader.GetByteWithNullCheck(22) ?? default(short);
        this.ArticleCode = reader.GetCode(23);
        this.EvaporationFactor = reader.GetDoubleWithNullCheck(24);
        this.EndWeight = reader.GetDoubleWithNullCheck(25);
        this.RecIdentifier = reader.GetStringWithNullCheck(26);
        // ActiveVersion and Level stay null when the column is null. Unlike Version, they may be
        // missing.
        this.ActiveVersion = reader.GetIntWithNullCheck(27);
        this.Level = reader.GetIntWithNullCheck(28);
        this.ProductionLineCode = reader.GetCode(29);
        this.Scrap = reader.GetDoubleWithNullCheck(30);
        this.ConsumptionSize = reader.GetDoubleWithNullCheck(31);
    }
}

/// <summary>
/// RecipeDeclarationValue.
/// </summary>
public class BX3RecipeDeclarationValue : IDataMigrationMappingMaster
{
    /// <summary>
    /// Gets or sets the ID.
    /// </summary>
    public long Id { get; set; }

    /// <summary>
    /// Gets or sets the Code.
    /// </summary>
    public string? Code { get; set; }

    /// <summary>
    /// Gets or sets the declaration set code.
    /// </summary>
    public string? DeclarationSetCode { get; set; }

    /// <summary>
    /// Gets or sets the ingredient code.
    /// </summary>
    public string? IngredientCode { get; set; }

    /// <summary>
    /// Gets or sets the ingredient company code.
    /// </summary>
    public string? IngredientCompanyCode { get; set; }

    /// <summary>
    /// Gets or sets the recipe code.
    /// </summary>
    public string? RecipeCode { get; set; }

    /// <summary>
    /// Gets or sets the recipe company code.
    /// </summary>
    public string? RecipeCompanyCode { get; set; }

    /// <summary>
    /// Gets or sets the recipe plant code.
    /// </summary>
    public string? RecipePlantCode { get; set; }

    /// <summary>
    /// Gets or sets the recipe version.
    /// </summary>
    public int? RecipeVersion { get; set; }

    /// <summary>
    /// Gets or sets the domain key.
    /// </summary>
    public string DomainKey { get; set; } = null!;
    
    /// <summary>
    /// Gets or sets the descriptions.
    /// </summary>
    public List<BX3Description>? Descriptions { get; set; }
    
    /// <summary>
    /// Gets or sets the declaration ingredient code.
    /// </summary>
    public string? DeclarationIngredientCode { get; set; }
   
    /// <summary>
    /// Gets or sets the percentage.
    /// </summary>
    public double? Percentage { get; set; }
    
    /// <summary>
    /// Gets or sets a value indicating whether the row is a processing aid.
    /// </summary>
    public bool ProcessingAid { get; set; }
    
    /// <summary>
    /// Gets or sets a value indicating whether the row is a warning.
    /// </summary>
    public bool Warning { get; set; }

    /// <inheritdoc />
    public void ReadData(System.Data.IDataReader reader)
    {
        // Only the declared indexes are read. Code, DomainKey and Descriptions are left as
        // initialised, with Descriptions staying null.
        this.Id = System.Convert.ToInt64(reader[0]);
        this.DeclarationSetCode = reader.GetCode(1);
        this.IngredientCode = reader.GetCode(2);
        this.IngredientCompanyCode = reader.GetCode(3);
        this.RecipeCode = reader.GetCode(4);
        this.RecipeCompanyCode = reader.GetCode(5);
        this.RecipePlantCode = reader.GetCode(6);
        this.RecipeVersion = reader.GetIntWithNullCheck(7);     
        this.DeclarationIngredientCode = reader.GetCode(8);
        this.Percentage = reader.GetDoubleWithNullCheck(9);
        // A null flag becomes false. ProcessingAid and Warning are therefore always set after
        // reading, even when the source row has no value.
        this.ProcessingAid = reader.GetBooleanWithNullCheck(10, false);
        this.Warning = reader.GetBooleanWithNullCheck(11, false);
    }
}

/// <summary>
/// RecipeDimension.
/// </summary>
public class BX3RecipeDimension : IDataMigrationItem, IDataMigrationMappingMaster
{
    /// <summary>
    /// Gets or sets the ID.
    /// </summary>
    public long Id { get; set; }

    /// <summary>
    /// Gets or sets the Code.
    /// </summary>
    public string? Code { get; set; }
    
    /// <summary>
    /// Gets or sets the compositions.
    /// </summary>
    public List<BX3CompoundComposition> Compositions { get; set; } = new();

    /// <summary>
    /// Gets or sets the created by.
    /// </summary>
    public string? CreatedBy { get; set; }

    /// <summary>
    /// Gets or sets the created on.
    /// </summary>
    public DateTime CreatedOn { get; set; }

    /// <summary>
    /// Gets or sets the modified by.
    /// </summary>
    public string? ModifiedBy { get; set; }

    /// <summary>
    /// Gets or sets the modified on.
    /// </summary>
    public DateTime ModifiedOn { get; set; }

    /// <summary>
    /// Gets or sets the group code.
    /// </summary>
    public string? GroupCode { get; set; }
    
    /// <summary>
    /// Gets or sets the recipe code.
    /// </summary>
    public string? RecipeCode { get; set; }
    
    /// <summary>
    /// Gets or sets the recipe company code.
    /// </summary>
    public string? RecipeCompanyCode { get; set; }
    
    /// <summary>
    /// Gets or sets the recipe plant code.
    /// </summary>
    public string? RecipePlantCode { get; set; }
    
    /// <summary>
    /// Gets or sets the recipe version.
    /// </summary>
    public int? RecipeVersion { get; set; }
    
    /// <summary>
    /// Gets or sets the evaporation factor.
    /// </summary>
    public double? EvaporationFactor { get; set; }

    /// <summary>
    /// Gets or sets the domain key.
    /// </summary>
    public string DomainKey { get; set; } = null!;
    
    /// <summary>
    /// Gets or sets the descriptions.
    /// </summary>
    public List<BX3Description>? Descriptions { get; set; }

    /// <inheritdoc />
    public void ReadData(System.Data.IDataReader reader)
    {
        // Code columns come from GetCode, while the user columns come from GetStringWithNullCheck.
        // Keep that split when adding columns so values are read the same way as their neighbours.
        this.Id = System.Convert.ToInt64(reader[0]);
        this.Code = reader.GetCode(1);
        this.CreatedBy = reader.GetStringWithNullCheck(2);
        // As in the recipe holder, the audit dates must be non-null or GetDateTime throws.
        this.CreatedOn = reader.GetDateTime(3);
        this.ModifiedBy = reader.GetStringWithNullCheck(4);
        this.ModifiedOn = reader.GetDateTime(5);
        // Positions 6 to 9 are the recipe key and factor. GroupCode and RecipeVersion have no
        // column here and keep their default values.
        this.RecipeCode = reader.GetCode(6);
        this.RecipeCompanyCode = reader.GetCode(7);
        this.RecipePlantCode = reader.GetCode(8);
        this.EvaporationFactor = reader.GetDoubleWithNullCheck(9);
    }
}

/// <summary>
/// RecipeLabelSettings.
/// </summary>
public class BX3RecipeLabelSettings : IDataMigrationMappingMaster
{
    /// <summary>
    /// Gets or sets the ID.
    /// </summary>
    public long Id { get; set; }
    
    /// <summary>
    /// Gets or sets the ID link.
    /// </summary>
    public long IdLink { get; set; }
    
    /// <summary>
    /// Gets or sets the label template code.
    /// </summary>
    public string? LabelTemplateCode { get; set; }
    
    /// <summary>
    /// Gets or sets the label group code.
    /// </summary>
    public string? LabelGroupCode { get; set; }
    
    /// <summary>
    /// Gets or sets the descriptions.
    /// </summary>
    public List<BX3Description> Descriptions { get; set; } = new();
    
    /// <summary>
    /// Gets or sets the compound code. (Recipe/article code).
    /// </summary>
    public string? CompoundCode { get; set; }
    
    /// <summary>
    /// Gets or sets the plant code.
    /// </summary>
    public string? PlantCode { get; set; }

    /// <summary>
    /// Gets or sets the company code.
    /// </summary>
    public string? CompanyCode { get; set; }
    
    /// <summary>
    /// Gets or sets a value indicating whether the label should be printed.
    /// </summary>
    public bool Select { get; set; }
    
    /// <summary>
    /// Gets or sets the language codes.
    /// </summary>
    public List<BX3Code> Languages { get; set; } = new();
    
    /// <summary>
    /// Gets or sets language code.
    /// </summary>
    public string? LanguageCode1 { get; set; }
    
    /// <summary>
    /// Gets or sets the label version code.
    /// </summary>
    public string? LabelCode { get; set; }
    
    /// <summary>
    /// Gets or sets the label version plant code.
    /// </summary>
    public string? LabelPlantCode { get; set; }
    
    /// <summary>
    /// Gets or sets the label version company code.
    /// </summary>
    public string? LabelCompanyCode { get; set; }

    /// <inheritdoc />
    public void ReadData(System.Data.IDataReader reader)
    {
        // Both Id and IdLink go through Convert.ToInt64, so both columns must be non-null. Either
        // may have any integral type.
        this.Id = System.Convert.ToInt64(reader[0]);
        this.IdLink = System.Convert.ToInt64(reader[1]);
        this.LabelTemplateCode = reader.GetCode(2);
        this.LabelGroupCode = reader.GetCode(3);
        // A null selection flag reads as false, so a label without a stored value counts as not
        // selected.
        this.Select = reader.GetBooleanWithNullCheck(4, false);
        // Only the single language code column is read. The Languages list stays empty after
        // ReadData.
        this.LanguageCode1 = reader.GetCode(5);
        this.LabelCode = reader.GetCode(6);
        this.LabelPlantCode = reader.GetCode(7);
        this.LabelCompanyCode = reader.GetCode(8);
    }
}

/// <summary>
/// RecipeMaterialConstraint.
/// </summary>
public class BX3RecipeMaterialConstraint : IDataMigrationMappingMaster
{
    /// <summary>
    /// Gets or sets the ID.
    /// </summary>
    public long Id { get; set; }

    /// <summary>
    /// Gets or sets the ingredient code.
    /// </summary>
    public string? IngredientCode { get; set; }

    /// <summary>
    /// Gets or sets the ingredient company code.
    /// </summary>
    public string? IngredientCompanyCode { get; set; }

    /// <summary>
    /// Gets or sets the recipe code.
    /// </summary>
    public string? RecipeCode { get; set; }

    /// <summary>
    /// Gets or sets the recipe company code.
    /// </summary>
    public string? RecipeCompanyCode { get; set; }

    /// <summary>
    /// Gets or sets the recipe plant code.
    /// </summary>
    public string? RecipePlantCode { get; set; }

    /// <summary>
    /// Gets or sets the recipe version.
    /// </summary>
    public int? RecipeVersion { get; set; }

    /// <summary>
    /// Gets or sets the minimum.
    /// </summary>
    public double? Minimum { get; set; }
    
    /// <summary>
    /// Gets or sets the maximum.
    /// </summary>
    public double? Maximum { get; set; }
    
    /// <summary>
    /// Gets or sets the amount.
    /// </summary>
    public double? Amount { get; set; }
    
    /// <summary>
    /// Gets or sets the measure code.
    /// </summary>
    public string? MeasureCode { get; set; }
    
    /// <summary>
    /// Gets or sets the quantity.
    /// </summary>
    public double? Quantity { get; set; }
    
    /// <summary>
    /// Gets or sets the quantity unit code.
    /// </summary>
    public string? QuantityUnitCode { get; set; }
    
    /// <summary>
    /// Gets or sets the scrap.
    /// </summary>
    public double? Scrap { get; set; }
    
    /// <inheritdoc />
    public void ReadData(System.Data.IDataReader reader)
    {
        // Columns 3 to 6 form the recipe key: code, company, plant and version. RecipeVersion
        // stays null when the column is null.
        this.Id = System.Convert.ToInt64(reader[0]);
        this.IngredientCode = reader.GetCode(1);
        this.IngredientCompanyCode = reader.GetCode(2);
        this.RecipeCode = reader.GetCode(3);
        this.RecipeCompanyCode = reader.GetCode(4);
        this.RecipePlantCode = reader.GetCode(5);
        this.RecipeVersion = reader.GetIntWithNullCheck(6);
        // Minimum, Maximum, Amount, Quantity and Scrap each stay null when their column is null.
        // This keeps "no limit" distinct from a limit of 0.
        this.Minimum = reader.GetDoubleWithNullCheck(7);     
        this.Maximum = reader.GetDoubleWithNullCheck(8);
        this.Amount = reader.GetDoubleWithNullCheck(9);
        this.MeasureCode = reader.GetCode(10);
        this.Quantity = reader.GetDoubleWithNullCheck(11);
        this.QuantityUnitCode = reader.GetCode(12);
        this.Scrap = reader.GetDoubleWithNullCheck(13);
    }
}

/// <summary>
/// RecipeNutrientConstraint.
/// </summary>
public class BX3RecipeNutrientConstraint : IDataMigrationMappingMaster
{
    /// <summary>
    /// Gets or sets the ID.
    /// </summary>
    public long Id { get; set; }
    
    /// <summary>
    /// Gets or sets the nutrient code.
    /// </summary>
    public string? NutrientCode { get; set; }
    
    /// <summary>
    /// Gets or sets the minimum.
    /// </summary>
    public double? Minimum { get; set; }
    
    /// <summary>
    /// Gets or sets the maximum.
    /// </summary>
    public double? Maximum { get; set; }
    
    /// <summary>
    /// Gets or sets the target.
    /// </summary>
    public double? Target { get; set; }
    
    /// <summary>
    /// Gets or sets the value.
    /// </summary>
    public double? Value { get; set; }
    
    /// <summary>
    /// Gets or sets the type res.
    /// </summary>
    public short? TypeRes { get; set; }

    /// <inheritdoc />
    public void ReadData(System.Data.IDataReader reader)
    {
        // Columns 2 to 5 are minimum, maximum, target and value, each nullable on its own.
        this.Id = System.Convert.ToInt64(reader[0]);
        this.NutrientCode = reader.GetCode(1);
        this.Minimum = reader.GetDoubleWithNullCheck(2);     
        this.Maximum = reader.GetDoubleWithNullCheck(3);
        this.Target = reader.GetDoubleWithNullCheck(4);
        this.Value = reader.GetDoubleWithNullCheck(5);
        // The stored type is a byte. Reading it as nullable and casting only when present keeps
        // null apart from 0. For example, a stored 3 becomes (short)3, and a null stays null
        // rather than becoming 0.
        var byteValue = reader.GetByteWithNullCheck(6);
        this.TypeRes = byteValue == null ? null : (short)byteValue;
    }
}

/// <summary>
/// RecipeProductionProperty.
/// </summary>
public class BX3RecipeProductionProperty : IDataMigrationItem, IDataMigrationMappingMaster
{
    /// <summary>
    /// Gets or sets the ID.
    /// </summary>
    public long Id { get; set; }

    /// <summary>
    /// Gets or sets the Code.
    /// </summary>
    public string? Code { get; set; }
    
    /// <summary>
    /// Gets or sets the company code.
    /// </summary>
    public string? CompanyCode { get; set; }
    
    /// <summary>
    /// Gets or sets the compound plant code.
    /// </summary>
    public string? CompoundPlantCode { get; set; }

    /// <summary>
    /// Gets or sets the created by.
    /// </summary>
    public string? CreatedBy { get; set; }
    
    /// <summary>
    /// Gets or sets the modified by.
    /// </summary>
    public string? ModifiedBy { get; set; }

    /// <summary>
    /// Gets or sets the modified on.
    /// </summary>
    public DateTime ModifiedOn { get; set; }

    /// <summary>
    /// Gets or sets the created on.
    /// </summary>
    public DateTime CreatedOn { get; set; }

    /// <summary>
    /// Gets or sets the plant code.
    /// </summary>
    public string? PlantCode { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the property is available.
    /// </summary>
    public bool Available { get; set; }

    /// <summary>
    /// Gets or sets the threshold.
    /// </summary>
    public double? Threshold { get; set; }

    /// <summary>
    /// Gets or sets the rounding factor.
    /// </summary>
    public double? RoundingFactor { get; set; }

    /// <summary>
    /// Gets or sets the rounding factor sign.
    /// </summary>
    public short? RoundingFactorSign { get; set; }

    /// <summary>
    /// Gets or sets the group code.
    /// </summary>
    public string? GroupCode { get; set; }
    
    /// <summary>
    /// Gets or sets the descriptions.
    /// </summary>
    public List<BX3Description>? Descriptions { get; set; }
    
    /// <summary>
    /// Gets or sets the domain key.
    /// </summary>
    public string DomainKey { get; set; } = null!;

    /// <inheritdoc />
    public void ReadData(System.Data.IDataReader reader)
    {
        // The plant columns are read in a fixed order: compound plant at 3 and plant at 8. Both
        // are codes from GetCode, so swapping the indexes silently swaps the two plants.
        this.Id = System.Convert.ToInt64(reader[0]);
        this.Code = reader.GetCode(1);
        this.CompanyCode = reader.GetCode(2);
        this.CompoundPlantCode = reader.GetCode(3);
        this.CreatedBy = reader.GetStringWithNullCheck(4);
        // CreatedOn is at 5, after CreatedBy at 4, matching the query order rather than the
        // property order. Both audit dates must be non-null.
        this.CreatedOn = reader.GetDateTime(5);      
        this.ModifiedBy = reader.GetStringWithNullCheck(6);
        this.ModifiedOn = reader.GetDateTime(7);
        this.PlantCode = reader.GetCode(8); 
        // GetBoolean is used directly here, so a null Available column throws. The other flags in
        // this file use the null-checked reader with a false default.
        this.Available = reader.GetBoolean(9); 
        // Threshold and RoundingFactor stay null when absent.
        this.Threshold = reader.GetDoubleWithNullCheck(10);
        this.RoundingFactor = reader.GetDoubleWithNullCheck(11);
        // The byte is handled the same way as TypeRes: a present value is widened to short, and
        // null is kept as null. For example, a stored 1 becomes (short)1.
        var byteValue = reader.GetByteWithNullCheck(12);
        this.RoundingFactorSign = byteValue == null ? null : (short)byteValue;
    }
}

/// <summary>
/// Family member.
/// </summary>
public class BX3FamilyMember : IDataMigrationMappingMaster
{
    /// <summary>
    /// Gets or sets the ID.
    /// </summary>
    public long Id { get; set; }
    
    /// <summary>
    /// Gets or sets the Code.
    /// </summary>
    public string? Code { get; set; }
    
    /// <summary>
    /// Gets or sets the company code.
    /// </summary>
    public string? CompanyCode { get; set; }
    
    /// <summary>
    /// Gets or sets the plant code.
    /// </summary>
    public string? PlantCode { get; set; }        
    
    /// <summary>
    /// Gets or sets the version.
    /// </summary>
    public int? Version { get; set; }
    
    /// <inheritdoc />
    public void ReadData(System.Data.IDataReader reader)
    {
        // Columns 1 to 4 form the member's key: code, company, plant and version. The version is
        // nullable.
        this.Id = System.Convert.ToInt64(reader[0]);
        this.Code = reader.GetCode(1);
        this.CompanyCode = reader.GetCode(2);
        this.PlantCode = reader.GetCode(3);
        this.Version = reader.GetIntWithNullCheck(4);
    }
}

/// <summary>
/// Serves.
/// </summary>
public class BX3Serving : IDataMigrationItem, IDataMigrationMappingMaster
{
    /// <summary>
    /// Gets or sets the ID.
    /// </summary>
    public long Id { get; set; }

    /// <summary>
    /// Gets or sets the Code.
    /// </summary>
    public string? Code { get; set; }
    
    /// <summary>
    /// Gets or sets the created by.
    /// </summary>
    public string? CreatedBy { get; set; }

    /// <summary>
    /// Gets or sets the created on.
    /// </summary>
    public DateTime CreatedOn { get; set; }

    /// <summary>
    /// Gets or sets the modified by.
    /// </summary>
    public string? ModifiedBy { get; set; }

    /// <summary>
    /// Gets or sets the modified on.
    /// </summary>
    public DateTime ModifiedOn { get; set; }

    /// <summary>
    /// Gets or sets the group code.
    /// </summary>
    public string? GroupCode { get; set; }
    
    /// <summary>
    /// Gets or sets the dilutor.
    /// </summary>
    public double? Dilutor { get; set; }
    
    /// <summary>
    /// Gets or sets the ingredient code.
    /// </summary>
    public string? IngredientCode { get; set; }
    
    /// <summary>
    /// Gets or sets the ingredient company code.
    /// </summary>
    public string? IngredientCompanyCode { get; set; }
    
    /// <summary>
    /// Gets or sets the dilutor unit code.
    /// </summary>
    public string? DilutorUnitCode { get; set; }

    /// <summary>
    /// Gets or sets the nutrient reference table code.
    /// </summary>
    public string? NutrientReferenceTableCode { get; set; }

    /// <summary>
    /// Gets or sets the servings per day.
    /// </summary>
    public int? ServingsPerDay { get; set; }

    /// <summary>
    /// Gets or sets the portion.
    /// </summary>
    public double? Portion { get; set; }

    /// <summary>
    /// Gets or sets the portion unit code.
    /// </summary>
    public string? PortionUnitCode { get; set; }
    
    /// <summary>
    /// Gets or sets the descriptions.
    /// </summary>
    public List<BX3Description> Descriptions { get; set; } = new();

    /// <summary>
    /// Gets or sets the domain key.
    /// </summary>
    public string DomainKey { get; set; } = null!;
   
    /// <summary>
    /// Gets or sets a value indicating whether a displayed servings is a usage of the recipe.
    /// </summary>
    public bool UseTotal { get; set; }
    
    /// <summary>
    /// Gets or sets a value indicating whether a displayed amount is based on the recipe's reference nutrient.
    /// </summary>
    public bool UseRefNutr { get; set; }

    /// <inheritdoc />
    public void ReadData(System.Data.IDataReader reader)
    {
        // After the key, the columns follow the query order, which puts PortionUnitCode last at
        // 11, after the two flags. Its position does not follow the property order.
        this.Id = System.Convert.ToInt64(reader[0]);
        this.Code = reader.GetCode(1);
        this.Dilutor = reader.GetDoubleWithNullCheck(2);
        // The ingredient code and company are read as plain strings instead of through GetCode, so
        // they do not get whatever processing GetCode applies to the other code columns.
        this.IngredientCode = reader.GetStringWithNullCheck(3);
        this.IngredientCompanyCode = reader.GetStringWithNullCheck(4);
        this.DilutorUnitCode = reader.GetCode(5);
        this.NutrientReferenceTableCode = reader.GetCode(6);
        // ServingsPerDay and Portion stay null when absent, so 0 remains a real stored value.
        this.ServingsPerDay = reader.GetIntWithNullCheck(7);
        this.Portion = reader.GetDoubleWithNullCheck(8);
        // Null flags read as false for both UseTotal and UseRefNutr.
        this.UseTotal = reader.GetBooleanWithNullCheck(9, false);
        this.UseRefNutr = reader.GetBooleanWithNullCheck(10, false);
        this.PortionUnitCode = reader.GetCode(11);
    }
}

/// <summary>
/// Text.
/// </summary>
public class BX3Text : IDataMigrationItem, IDataMigrationMappingMaster
{
    /// <summary>
    /// Gets or sets the ID.
    /// </summary>
    public long Id { get; set; }

    /// <summary>
    /// Gets or sets the Code.
    /// </summary>
    public string? Code { get; set; }
    
    /// <summary>
    /// Gets or sets the created by.
    /// </summary>
    public string? CreatedBy { get; set; }

    /// <summary>
    /// Gets or sets the created on.
    /// </summary>
    public DateTime CreatedOn { get; set; }

    /// <summary>
    /// Gets or sets the modified by.
    /// </summary>
    public string? ModifiedBy { get; set; }

    /// <summary>
    /// Gets or sets the modified on.
    /// </summary>
    public DateTime ModifiedOn { get; set; }

    /// <summary>
    /// Gets or sets the group code.
    /// </summary>
    public string? GroupCode { get; set; }

    /// <summary>
    /// Gets or sets the domain key.
    /// </summary>
    public string DomainKey { get; set; } = null!;
    
    /// <summary>
    /// Gets or sets a value indicating whether the text uses its font setting.
    /// </summary>
    public bool Font { get; set; }
    
    /// <summary>
    /// Gets or sets the type of the text.
    /// </summary>
    public int Type { get; set; }
    
    /// <summary>
    /// Gets or sets the descriptions.
    /// </summary>
    public List<BX3Description>? Descriptions { get; set; }

    /// <summary>
    /// Gets or sets the formatted descriptions.
    /// </summary>
    public List<BX3DescriptionFormatted>? DescriptionsFormatted { get; set; }

    /// <inheritdoc />
    public void ReadData(System.Data.IDataReader reader)
    {
        // GroupCode, DomainKey and both description lists are not filled here. The lists stay null
        // after ReadData.
        this.Id = System.Convert.ToInt64(reader[0]);
        this.Code = reader.GetCode(1);
        this.CreatedBy = reader.GetStringWithNullCheck(2);
        this.CreatedOn = reader.GetDateTime(3);
        this.ModifiedBy = reader.GetStringWithNullCheck(4);
        this.ModifiedOn = reader.GetDateTime(5);
        // Convert.ToInt32 accepts a byte, smallint or int column. It throws on DBNull and on
        // values outside the int range.
        this.Type = System.Convert.ToInt32(reader[6]);
        var value = reader.GetShortWithNullCheck(7);
        this.Font = (value != 0);
    }
}

/// <summary>
/// Text analysis.
/// </summary>
public class BX3TextAnalysis : IDataMigrationItem, IDataMigrationMappingMaster
{

    /// <summary>
    /// Gets or sets the ID.
    /// </summary>
    public long Id { get; set; }

    /// <summary>
    /// Gets or sets the Code.
    /// </summary>
    public string? Code { get; set; }
    
    /// <summary>
    /// Gets or sets the created by.
    /// </summary>
    public string? CreatedBy { get; set; }

    /// <summary>
    /// Gets or sets the created on.
    /// </summary>
    public DateTime CreatedOn { get; set; }

    /// <summary>
    /// Gets or sets the modified by.
    /// </summary>
    public string? ModifiedBy { get; set; }

    /// <summary>
    /// Gets or sets the modified on.
    /// </summary>
    public DateTime ModifiedOn { get; set; }

    /// <summary>
    /// Gets or sets the group code.
    /// </summary>
    public string? GroupCode { get; set; }
    
    /// <summary>
    /// Gets or sets the descriptions.
    /// </summary>
    public List<BX3Description> Descriptions { get; set; } = new();

    /// <summary>
    /// Gets or sets the domain key.
    /// </summary>
    public string DomainKey { get; set; } = null!;
    
    /// <summary>
    /// Gets or sets the text analysis selections.
    /// </summary>
    public List<BX3TextAnalysisSelection> TextAnalysisSelection { get; set; } = new();

    /// <inheritdoc />
    public void ReadData(System.Data.IDataReader reader)
    {
        // Only the key and audit columns are read. Descriptions and TextAnalysisSelection stay as
        // empty lists, and GroupCode and DomainKey are not assigned.
        this.Id = System.Convert.ToInt64(reader[0]);
        this.Code = reader.GetCode(1);
        this.CreatedBy = reader.GetStringWithNullCheck(2);
        // The audit dates must be non-null, because GetDateTime throws on a null column.
        this.CreatedOn = reader.GetDateTime(3);
        this.ModifiedBy = reader.GetStringWithNullCheck(4);
        this.ModifiedOn = reader.GetDateTime(5);
    }
}
#endregion
