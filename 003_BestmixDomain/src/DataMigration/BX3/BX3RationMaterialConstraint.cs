/*
 * Holds one material constraint row of a ration. Each row has an ingredient with its company code,
 * the compound it belongs to, optional minimum, maximum and amount values, a nullable type code
 * and a basis flag. ReadData maps columns 0 to 10 by position, so the query must return them in
 * this order.
 */
using System;
using System.Data;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3;

public class BX3RationMaterialConstraint : IDataMigrationMappingMaster
{
    // BX3 Ration default Code = '0', CompanyCode = 'jaldatia', CompoundPlantCode = 'AN', CompoundCompanyCode = 'jaldatia' 
    
    public long Id { get; set; }
    public string IngredientCode { get; set; }
    public string IngredientCompanyCode { get; set; }
    public string CompoundCode { get; set; }
    public string CompoundCompanyCode { get; set; }
    public string CompoundPlantCode { get; set; }
    public double? Minimum { get; set; }
    public double? Maximum { get; set; }
    public double? Amount { get; set; }
    public short? TypeRes { get; set; }
    public bool Basis { get; set; }

    public void ReadData(IDataReader reader)
    {
        Id = Convert.ToInt64(reader[0]);
        IngredientCode = SqlDataReaderHelper.GetCode(reader, 1);
        IngredientCompanyCode = SqlDataReaderHelper.GetCode(reader, 2);
        CompoundCode = SqlDataReaderHelper.GetCode(reader, 3);
        CompoundCompanyCode = SqlDataReaderHelper.GetCode(reader, 4);
        CompoundPlantCode = SqlDataReaderHelper.GetCode(reader, 5);
        Minimum = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 6);
        Maximum = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 7);
        Amount = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 8);
        // The helper result is cast to byte? and then widens implicitly to short?. A null stays
        // null, and a stored byte such as 2 becomes 2.
        TypeRes = (byte?)SqlDataReaderHelper.GetByteWithNullCheck(reader, 9);
        // GetBoolean has no null handling, so column 10 must always hold a value, unlike the
        // nullable columns before it.
        Basis = reader.GetBoolean(10);
    }
}
