/*
 * Holds one term of an external ingredient constraint, read from five columns: id, term type byte,
 * factor, and the ingredient code with its company code.
 */
using Bestmix.Domain.DataMigration.Helpers;
using System;
using System.Data;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3ExternalIngredientConstraintTerm : IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public byte TermType { get; set; }
        public double Factor { get; set; }
        public string IngredientCode { get; set; }
        public string IngredientCompanyCode { get; set; }

        public void ReadData(IDataReader reader)
        {
            this.Id = Convert.ToInt64(reader[0]);
            this.TermType = reader.GetByte(1);
            // GetDouble is called directly, so the factor column must be non-null.
            this.Factor = reader.GetDouble(2);
            this.IngredientCode = SqlDataReaderHelper.GetCode(reader, 3);
            this.IngredientCompanyCode = SqlDataReaderHelper.GetCode(reader, 4);
        }
    }
}
