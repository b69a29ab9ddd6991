/*
 * Holds one nutrient constraint row of a ration: a nutrient code plus three sets of limits. The
 * overall set has a minimum, maximum, target and type, while the Base and Compl sets each have a
 * minimum, maximum and type. ReadData maps columns 0 to 11 by position, so the query must keep
 * this order.
 */
using System;
using System.Data;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3;

public class BX3RationNutrientConstraint : IDataMigrationMappingMaster
{
    // BX3 Ration default Code = '0', CompanyCode = 'jaldatia', CompoundPlantCode = 'AN', CompoundCompanyCode = 'jaldatia' 

    public long Id { get; set; }
    public string NutrientCode { get; set; }
    public double? Minimum { get; set; }
    public double? Maximum { get; set; }
    public double? Target { get; set; }
    public short? TypeRes { get; set; }
    public double? MinimumBase { get; set; }
    public double? MaximumBase { get; set; }
    public short? TypeResBase { get; set; }
    public double? MinimumCompl { get; set; }
    public double? MaximumCompl { get; set; }
    public short? TypeResCompl { get; set; }

    public void ReadData(IDataReader reader)
    {
        Id = Convert.ToInt64(reader[0]);
        NutrientCode = SqlDataReaderHelper.GetCode(reader, 1);
        Minimum = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 2);
        Maximum = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 3);
        Target = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 4);
        // Each type column is cast to byte? and widened to short?, keeping null as null. The same
        // applies to columns 8 and 11.
        TypeRes = (byte?)SqlDataReaderHelper.GetByteWithNullCheck(reader, 5);
        // Columns 6 to 8 fill the Base set and columns 9 to 11 the Compl set, each ordered
        // minimum, maximum, type. Neither set has a target, unlike the overall set.
        MinimumBase = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 6);
        MaximumBase = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 7);
        TypeResBase = (byte?)SqlDataReaderHelper.GetByteWithNullCheck(reader, 8);
        MinimumCompl = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 9);
        MaximumCompl = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 10);
        TypeResCompl = (byte?)SqlDataReaderHelper.GetByteWithNullCheck(reader, 11);
    }
}
