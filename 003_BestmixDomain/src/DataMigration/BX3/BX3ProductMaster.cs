/*
 * Holds one product master row from the BX3 source, with empty lists for its child records such as
 * descriptions, extra ingredients, label settings and constraints. ReadData maps 14 columns (0 to
 * 13) by position, so the source query must keep this exact column order. DomainKey and the lists
 * are left for other code to fill.
 */
using System.Collections.Generic;
using System;
using System.Data;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3;

// BX3 corresponds majorrawmaterial.
public class BX3ProductMaster : IDataMigrationItem, IDataMigrationMappingMaster
{
    public string DomainKey { get; set; }

    public long Id { get; set; }
    public string Code { get; set; }
    public string CreatedBy { get; set; }
    public DateTime CreatedOn { get; set; }
    public string ModifiedBy { get; set; }
    public DateTime ModifiedOn { get; set; }
    public string GroupCode { get; set; }
    public string CompanyCode { get; set; }
    public string PlantCode { get; set; }
    public string CompoundCode { get; set; }
    public string CompoundPlantCode { get; set; }
    public string CompoundCompanyCode { get; set; }
    public string AnimalTypeCode { get; set; }
    
    //0 = not mentioned 
    //1 = mentioned in formula
    //2 = mentioned in ration
    public byte Option { get; set; }

    public List<BX3Description> Descriptions { get; set; } = new List<BX3Description>();
    public List<BX3ExtraIngredients> ExtraIngredients { get; set; } = new List<BX3ExtraIngredients>();
    public List<BX3RecipeLabelSettings> RecipeLabelSettings { get; set; } = new List<BX3RecipeLabelSettings>();
    public List<BX3CompoundNutrientConstraint> NutrientConstraints { get; set; } = new List<BX3CompoundNutrientConstraint>();
    public List<BX3ParameterValues> ParameterValues { get; set; } = new List<BX3ParameterValues>();
    public List<BX3ExtraInformationValues> LibraryValues { get; set; } = new List<BX3ExtraInformationValues>();
    public List<BX3ParameterValues> LibraryFieldListValues { get; set; } = new List<BX3ParameterValues>();


    public void ReadData(IDataReader reader)
    {
        // Column 0 goes through Convert.ToInt64, so any integral column type works. The dates in
        // columns 3 and 5 are read with GetDateTime without null handling, so they must be
        // present.
        Id = Convert.ToInt64(reader[0]);
        Code = SqlDataReaderHelper.GetCode(reader, 1);
        CreatedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 2);
        CreatedOn = reader.GetDateTime(3);
        ModifiedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 4);
        ModifiedOn = reader.GetDateTime(5);
        GroupCode = SqlDataReaderHelper.GetCode(reader, 6);
        PlantCode = SqlDataReaderHelper.GetCode(reader, 7);
        CompanyCode = SqlDataReaderHelper.GetCode(reader, 8);
        // The compound codes in columns 9 to 11 are read with GetStringWithNullCheck, not with
        // GetCode as the earlier code columns are.
        CompoundCode = SqlDataReaderHelper.GetStringWithNullCheck(reader, 9);
        CompoundPlantCode = SqlDataReaderHelper.GetStringWithNullCheck(reader, 10);
        CompoundCompanyCode = SqlDataReaderHelper.GetStringWithNullCheck(reader, 11);
        // The ?? operator turns a null source byte into 0, so a missing value reads as the first
        // option listed above Option.
        Option = SqlDataReaderHelper.GetByteWithNullCheck(reader, 12) ?? 0;
        // AnimalTypeCode comes last here, at column 13, and is read with GetStringWithNullCheck,
        // whereas BX3Product reads it with GetCode at column 10.
        AnimalTypeCode = SqlDataReaderHelper.GetStringWithNullCheck(reader, 13);
    }
}
