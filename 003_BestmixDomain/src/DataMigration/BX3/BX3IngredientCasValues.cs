/*
 * Holds one CAS number with an optional concentration, read from three columns.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Bestmix.Domain.DataMigration.Helpers;
using System;
using System.Data;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3IngredientCasValues: IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string CasNumber { get; set; }
        public double? Concentration { get; set; }

        public void ReadData(IDataReader reader)
        {
            this.Id = Convert.ToInt64(reader[0]);
            // The CAS number is read with the code helper, like the other code columns.
            this.CasNumber = SqlDataReaderHelper.GetCode(reader, 1);
            // A null concentration stays null rather than becoming 0.
            this.Concentration = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 2);
        }
    }
}
