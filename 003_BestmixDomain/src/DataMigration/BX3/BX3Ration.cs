/*
 * Holds one ration row from the BX3 source, including pricing, cost and silo-count fields, floater
 * codes, and empty lists for descriptions, attachments and four kinds of constraints. ReadData
 * maps 33 columns (0 to 32) by position, so the query must keep this exact order. It fills only
 * scalar properties. DomainKey and all lists, including those of BX3RationMaterialConstraint and
 * BX3RationNutrientConstraint, are left for other code to set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3;

// BX3 corresponds product.
public class BX3Ration : IDataMigrationItem, IDataMigrationMappingMaster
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
    public string Memo { get; set; }
    public string AnimalTypeCode { get; set; }
    public string IngredientPricelistCode { get; set; }
    public string IngredientPricelistCompanyCode { get; set; }
    public string IngredientPricelistComplementCode { get; set; }
    public string IngredientPricelistComplementCompanyCode { get; set; }
    public string ReferenceNutrientCode { get; set; }
    public double? ReferenceNutrientValue { get; set; }
    public string CurrencyCode { get; set; }
    public double? ProductionCost { get; set; }
    public double? AddedCost { get; set; }
    public double? AddedCostComplement { get; set; }
    public short OptimizeRation { get; set; }
    public string CompoundCode { get; set; }
    public string CompoundPlantCode { get; set; }
    public string CompoundCompanyCode { get; set; }
    /// <summary>
    /// This is nullable, so a missing silo count stays distinct from a count of 0. The same holds
    /// for NbrOfSilosComplement.
    /// </summary>
    public int? NbrOfSilosBase { get; set; }
    public int? NbrOfSilosComplement { get; set; }
    public string IngFloaterCode { get; set; }
    public string IngCompanyFloaterCode { get; set; }
    public string CompoundFloaterCode { get; set; }
    public string CompoundPlantFloaterCode { get; set; }
    public string CompoundCompanyFloaterCode { get; set; }
    public bool FloaterIsBasis { get; set; }


    /// <summary>
    /// These lists start empty so other code can add child records without null checks. ReadData
    /// does not touch any of them.
    /// </summary>
    public List<BX3Description> Descriptions { get; set; } = new List<BX3Description>();
    //ParameterValues = Base values 
    public List<BX3ParameterValues> ParameterValues { get; set; } = new List<BX3ParameterValues>();
    public List<BX3Attachment> Attachments { get; set; } = new List<BX3Attachment>();

    public List<BX3RationMaterialConstraint> MaterialConstraints { get; set; } = new List<BX3RationMaterialConstraint>();
    public List<BX3InternalMaterialConstraint> InternalMaterialConstraints { get; set; } = new List<BX3InternalMaterialConstraint>();
    public List<BX3GeneralConstraint> GeneralConstraints { get; set; } = new List<BX3GeneralConstraint>();
    public List<BX3RationNutrientConstraint> NutrientConstraints { get; set; } = new List<BX3RationNutrientConstraint>();

    public void ReadData(IDataReader reader)
    {
        // Columns 0 to 8 follow the same layout as BX3ProductMaster: id, code, the four audit
        // fields, group, plant and company. Column 9 onward is specific to rations.
        Id = Convert.ToInt64(reader[0]);
        Code = SqlDataReaderHelper.GetCode(reader, 1);
        CreatedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 2);
        // CreatedOn and ModifiedOn use GetDateTime directly, so the query must return non-null
        // dates in columns 3 and 5.
        CreatedOn = reader.GetDateTime(3);
        ModifiedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 4);
        ModifiedOn = reader.GetDateTime(5);
        GroupCode = SqlDataReaderHelper.GetCode(reader, 6);
        PlantCode = SqlDataReaderHelper.GetCode(reader, 7);
        CompanyCode = SqlDataReaderHelper.GetCode(reader, 8);
        AnimalTypeCode = SqlDataReaderHelper.GetCode(reader, 9);
        Memo = SqlDataReaderHelper.GetStringWithNullCheck(reader, 10);
        // Columns 11 to 14 hold two pricelist pairs, the plain one and the Complement one, each a
        // code followed by its company code.
        IngredientPricelistCode = SqlDataReaderHelper.GetCode(reader, 11);
        IngredientPricelistCompanyCode = SqlDataReaderHelper.GetCode(reader, 12);
        IngredientPricelistComplementCode = SqlDataReaderHelper.GetCode(reader, 13);
        IngredientPricelistComplementCompanyCode = SqlDataReaderHelper.GetCode(reader, 14);
        ReferenceNutrientCode = SqlDataReaderHelper.GetCode(reader, 15);
        ReferenceNutrientValue = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 16);
        CurrencyCode = SqlDataReaderHelper.GetCode(reader, 17);
        ProductionCost = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 18);
        AddedCost = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 19);
        AddedCostComplement = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 20);
        // After ?? replaces null with 0, the byte widens to short. For example, a null column
        // gives 0 and a stored 1 gives 1.
        OptimizeRation = SqlDataReaderHelper.GetByteWithNullCheck(reader, 21) ?? 0;
        // The compound codes in columns 22 to 24 and the floater codes in 27 to 31 use
        // GetStringWithNullCheck rather than GetCode.
        CompoundCode = SqlDataReaderHelper.GetStringWithNullCheck(reader, 22);
        CompoundPlantCode = SqlDataReaderHelper.GetStringWithNullCheck(reader, 23);
        CompoundCompanyCode = SqlDataReaderHelper.GetStringWithNullCheck(reader, 24);
        NbrOfSilosBase = SqlDataReaderHelper.GetIntWithNullCheck(reader, 25);
        NbrOfSilosComplement = SqlDataReaderHelper.GetIntWithNullCheck(reader, 26);
        IngFloaterCode = SqlDataReaderHelper.GetStringWithNullCheck(reader, 27);
        IngCompanyFloaterCode = SqlDataReaderHelper.GetStringWithNullCheck(reader, 28);
        CompoundFloaterCode = SqlDataReaderHelper.GetStringWithNullCheck(reader, 29);
        CompoundPlantFloaterCode = SqlDataReaderHelper.GetStringWithNullCheck(reader, 30);
        CompoundCompanyFloaterCode = SqlDataReaderHelper.GetStringWithNullCheck(reader, 31);
        // This is the only boolean read in this class. Unlike the boolean reads in BX3Product, it
        // passes an extra third argument, true, to the helper.
        FloaterIsBasis = SqlDataReaderHelper.GetBooleanWithNullCheck(reader, 32, true);
    }
}
