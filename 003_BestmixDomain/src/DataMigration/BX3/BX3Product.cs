/*
 * Holds one product row read from a BX3 source database, along with lists for its child records.
 * ReadData fills the scalar properties from one data-reader row by fixed column position. The
 * query feeding it must therefore return its 38 columns (0 to 37) in exactly the order read here.
 * ReadData does not touch DomainKey or the child lists, so DomainKey stays unset until other code
 * assigns it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Bestmix.Domain.DataMigration.Helpers;


namespace Bestmix.Domain.DataMigration.BX3;

// BX3 corresponds product.
public class BX3Product : IDataMigrationItem, IDataMigrationMappingMaster
{

    public string DomainKey { get; set; }

    public long Id { get; set; }
    public string Code { get; set; }
    public string CreatedBy { get; set; }
    public DateTime CreatedOn { get; set; }
    public string ModifiedBy { get; set; }
    public DateTime ModifiedOn { get; set; }
    public string GroupCode { get; set; }
    public int Version { get; set; }
    /// <summary>
    /// CompanyCode is declared before PlantCode, but ReadData reads PlantCode from column 8 and
    /// CompanyCode from column 9. The column order, not this declaration order, decides the
    /// mapping.
    /// </summary>
    public string CompanyCode { get; set; }
    public string PlantCode { get; set; }
    public string AnimalTypeCode { get; set; }
    public string IngredientPricelistCode { get; set; }
    public string IngredientPricelistCompanyCode { get; set; }
    public double? BatchWeight { get; set; }
    public bool ActiveVersion { get; set; }
    public string ReferenceNutrientCode { get; set; }
    public double? ReferenceNutrientValue { get; set; }
    public string Memo { get; set; }
    public string FloaterCode { get; set; }
    public string FloaterCompanyCode { get; set; }
    public string CurrencyCode { get; set; }
    public double? ProductionCost { get; set; }

    // description of compound, in % from compound (for compound ration: in % from ration)
    public double? InclusionRate { get; set; } 

    // decscription of compund in DM, in % from compound DM (for compound ration : in % from raion DM)
    public double? InclusionRateDM { get; set; }  

    public double? Evaporation { get; set; }
    public double? EvaporationTill { get; set; }
    public bool ApplyEvaporation { get; set; }
    public string CompoundCode { get; set; }
    public string CompoundPlantCode { get; set; }
    public string CompoundCompanyCode { get; set; }
    public DateTime? ValidFrom { get; set; }
    public DateTime? ValidTill { get; set; }
    public double? ProductPrice { get; set; }
    /// <summary>
    /// ReadData fills this with GetByte, and the byte widens to short, so stored values range from
    /// 0 to 255.
    /// </summary>
    public short PhysicalState { get; set; }
    public string ArticleCode { get; set; }
    public string UFI { get; set; }
    public bool Premix { get; set; }
    public double? EvaporationFactor { get; set; }

    

    /// <summary>
    /// Each child list starts as an empty list, so callers can add to it or iterate it without a
    /// null check. ReadData fills none of them.
    /// </summary>
    public List<BX3Description> Descriptions { get; set; } = new List<BX3Description>();
    public List<BX3CompoundMaterialConstraint> MaterialConstraints { get; set; } = new List<BX3CompoundMaterialConstraint>();
    public List<BX3CompoundNutrientConstraint> NutrientConstraints { get; set; } = new List<BX3CompoundNutrientConstraint>();
    public List<BX3ParameterValues> ParameterValues { get; set; } = new List<BX3ParameterValues>();
    public List<BX3ExtraInformationValues> LibraryValues { get; set; } = new List<BX3ExtraInformationValues>();
    /// <summary>
    /// This list has the same element type as ParameterValues but is a separate list, so entries
    /// added here do not show up through ParameterValues.
    /// </summary>
    public List<BX3ParameterValues> LibraryFieldListValues { get; set; } = new List<BX3ParameterValues>();
    public List<BX3LibraryValues> GhsLibraryValues { get; set; } = new List<BX3LibraryValues>();
    public List<BX3CompoundComposition> ConsolidatedComposition { get; set; } = new List<BX3CompoundComposition>();
    public List<BX3Attachment> Attachments { get; set; } = new List<BX3Attachment>();

    public void ReadData(IDataReader reader)
    {
        // Convert.ToInt64 accepts any integral column type the provider returns, such as int or
        // bigint, but it throws if the value is DBNull.
        Id = Convert.ToInt64(reader[0]);
        Code = SqlDataReaderHelper.GetCode(reader, 1);
        CreatedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 2);
        // This is read directly with GetDateTime, without a null-check helper, so the query must
        // always return a value here. The same holds for ModifiedOn in column 5 and Version in
        // column 7.
        CreatedOn = reader.GetDateTime(3);
        ModifiedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 4);
        ModifiedOn = reader.GetDateTime(5);
        GroupCode = SqlDataReaderHelper.GetCode(reader, 6);
        Version = reader.GetInt32(7);
        PlantCode = SqlDataReaderHelper.GetCode(reader, 8);
        CompanyCode = SqlDataReaderHelper.GetCode(reader, 9);
        AnimalTypeCode = SqlDataReaderHelper.GetCode(reader, 10);
        IngredientPricelistCode = SqlDataReaderHelper.GetCode(reader, 11);
        IngredientPricelistCompanyCode = SqlDataReaderHelper.GetCode(reader, 12);
        BatchWeight = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 13);
        ActiveVersion = SqlDataReaderHelper.GetBooleanWithNullCheck(reader, 14);
        ReferenceNutrientCode = SqlDataReaderHelper.GetCode(reader, 15);
        ReferenceNutrientValue = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 16);
        Memo = SqlDataReaderHelper.GetStringWithNullCheck(reader, 17);
        FloaterCode = SqlDataReaderHelper.GetCode(reader, 18);
        FloaterCompanyCode = SqlDataReaderHelper.GetCode(reader, 19);
        CurrencyCode = SqlDataReaderHelper.GetCode(reader, 20);
        ProductionCost = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 21);
        InclusionRate = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 22);
        InclusionRateDM = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 23);
        Evaporation = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 24);
        EvaporationTill = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 25);
        ApplyEvaporation = SqlDataReaderHelper.GetBooleanWithNullCheck(reader, 26);
        // The compound codes in columns 27 to 29 are read with GetStringWithNullCheck rather than
        // GetCode, unlike the other code columns in this row.
        CompoundCode = SqlDataReaderHelper.GetStringWithNullCheck(reader, 27);
        CompoundPlantCode = SqlDataReaderHelper.GetStringWithNullCheck(reader, 28);
        CompoundCompanyCode = SqlDataReaderHelper.GetStringWithNullCheck(reader, 29);
        ValidFrom = SqlDataReaderHelper.GetDateTimeWithNullCheck(reader, 30);
        ValidTill = SqlDataReaderHelper.GetDateTimeWithNullCheck(reader, 31);
        ProductPrice = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 32);
        // GetByte has no null handling, so column 33 must always hold a byte value.
        PhysicalState = reader.GetByte(33);
        ArticleCode = SqlDataReaderHelper.GetCode(reader, 34);
        UFI = SqlDataReaderHelper.GetStringWithNullCheck(reader, 35);
        // The nullable byte is compared to 1 with lifted equality. A null, 0 or any other byte
        // therefore gives false rather than throwing, and only a stored 1 sets Premix.
        Premix = SqlDataReaderHelper.GetByteWithNullCheck(reader, 36) == 1;
        EvaporationFactor = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 37);
    }
}
