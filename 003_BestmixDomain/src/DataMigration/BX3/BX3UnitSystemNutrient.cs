/*
 * Row model linking a nutrient to a unit within a unit system, read from columns 0 to 4. Each code
 * is read with the code helper, and the optional decimals count with a nullable int reader.
 */
using System;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3UnitSystemNutrient : IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string NutrientCode { get; set; }
        public string UnitCode { get; set; }
        public string NutrientUnitCode { get; set; }
        /// <summary>
        /// Null when the decimals column is null, as read by GetIntWithNullCheck.
        /// </summary>
        public int? Decimals { get; set; }

        public void ReadData(System.Data.IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            NutrientCode = SqlDataReaderHelper.GetCode(reader, 1);
            UnitCode = SqlDataReaderHelper.GetCode(reader, 2);
            NutrientUnitCode = SqlDataReaderHelper.GetCode(reader, 3);
            Decimals = SqlDataReaderHelper.GetIntWithNullCheck(reader, 4);
        }
    }
}
