/*
 * Holds one link from an equation to an ingredient, given by the ingredient code and company code,
 * read from three columns.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Bestmix.Domain.DataMigration.Helpers;
using System;
using System.Data;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3IngredientEquationLink : IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string IngredientCode { get; set; }
        public string IngredientCompanyCode { get; set; }

        public void ReadData(IDataReader reader)
        {
            // Convert.ToInt64 turns whatever numeric type column 0 holds into a long.
            this.Id = Convert.ToInt64(reader[0]);
            this.IngredientCode = SqlDataReaderHelper.GetCode(reader, 1);
            this.IngredientCompanyCode = SqlDataReaderHelper.GetCode(reader, 2);
        }
    }
}
